/*
 * Find-and-replace panel that drives a Finder shared with a document. Typing and the two
 * checkboxes push the search text and options into the finder as they change, so the finder holds
 * the current criteria before any button is pressed. The find buttons execute the FindNext or
 * FindPrev routed command and then read the finder's LastFindSuccessful flag to set the status
 * line. The replace actions call the finder directly. Closing is reported to the host through the
 * Close event.
 */
using ImmerseLib.Model;
using ImmerseLib.ViewModel;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ImmerseLib.View
{
    /// <summary>
    /// Interaction logic for FindControl.xaml
    /// </summary>
    public partial class FindControl : System.Windows.Controls.UserControl
    {
        public delegate void CloseEventHandler(object sender, System.Windows.RoutedEventArgs e);

        /// <summary>
        /// The finder object of the cdocument this control is associated with
        /// </summary>
        Finder finder;

        /// <summary>
        /// Gets the TextBox
        /// </summary>
        public TextBox FindTextBox
        {
            get { return findTextBox; }
        }

        /// <summary>
        /// Creates a new findcontrol for the given finder object
        /// </summary>
        /// <param name="finder">The finder object for your cdocument</param>
        public FindControl(Finder finder)
        {
            InitializeComponent();
            this.finder = finder;
            // Each keystroke updates FindString, so the next find uses the text as currently
            // typed.
            findTextBox.TextChanged += findTextBox_TextChanged;
            findNextButton.Click += new RoutedEventHandler(OnFindNextClick);
            findPrevButton.Click += new RoutedEventHandler(OnFindPrevClick);
            replaceAllButton.Click += new RoutedEventHandler(OnReplaceAllClick);
            replaceButton.Click += new RoutedEventHandler(OnReplaceClick);
            closeButton.Click += new RoutedEventHandler(OnCloseClick);
            // Both Checked and Unchecked go to the same handler, so the finder follows the box in
            // both directions.
            wholeWordsCheckBox.Unchecked += wholeWordsCheckBox_CheckedChanged;
            wholeWordsCheckBox.Checked += wholeWordsCheckBox_CheckedChanged;
            matchCaseCheckBox.Unchecked +=matchCaseCheckBox_CheckedChanged;
            matchCaseCheckBox.Checked += matchCaseCheckBox_CheckedChanged;
            Loaded += (object sender, RoutedEventArgs e) =>
                {
                    // Once loaded, moves keyboard focus to the next element in tab order.
                    MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                };
        }

        private void findTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            finder.FindString = findTextBox .Text;
        }

        private void wholeWordsCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; a null (indeterminate) state leaves the finder option
            // unchanged.
            if (wholeWordsCheckBox.IsChecked.HasValue)
            {
                finder.MatchWholeWords = wholeWordsCheckBox.IsChecked.Value;
            }
        }

        private void matchCaseCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (matchCaseCheckBox.IsChecked.HasValue)
            {
                finder.MatchCase = matchCaseCheckBox.IsChecked.Value;
            }
        }

        public event CloseEventHandler Close;

        protected virtual void OnClose(System.Windows.RoutedEventArgs e)
        {
            Close(this, e);
        }

        void OnCloseClick(object sender, RoutedEventArgs e)
        {
            CloseRequested();
        }

        /// <summary>
        /// Find Backwards or Forwards
        /// </summary>
        /// <param name="backwards"></param>
        private void doFind(bool backwards)
        {
            // The commands are raised with this control as target. The search itself happens in
            // their handlers, and only afterwards is the finder's result flag read.
            if (backwards)
                ImmerseEdCommands.FindPrev.Execute(null, this);
            else
                ImmerseEdCommands.FindNext.Execute(null, this);

            updateFindStatus();
        }
 
        /// <summary>
        /// Updates the text in the find status textblock
        /// </summary>
        private void updateFindStatus()
        {
            if (finder.LastFindSuccessful)
            {
                statusText.Text = "";
            }
            else
            {
                // For example, a failed search for cat shows: "cat" not found.
                statusText.Text = '"' + findTextBox.Text + "\" not found.";
            }
        }

        void OnFindPrevClick(object sender, RoutedEventArgs e)
        {
            doFind(true);
        }

        void OnFindNextClick(object sender, RoutedEventArgs e)
        {
            doFind(false);
        }

        void OnReplaceClick(object sender, RoutedEventArgs e)
        {
            // The status is refreshed from the finder's last-find flag after the replace.
            finder.doReplace(true, replaceTextBox.Text);
            updateFindStatus();
        }

        void OnReplaceAllClick(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // Shown before the worker starts; the count message from worker_DoWork replaces it
            // when the replacement finishes.
            statusText.Text = "Replacing...";
            worker.RunWorkerAsync();
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a pool thread, but the text boxes and status text belong to the UI
            // thread. The method therefore re-enters itself through the dispatcher, and the worker
            // blocks until it returns. For example, replaceAll returning 3 gives "Replaced 3
            // instances."
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    worker_DoWork(sender, e);
                }));
            }
            else
            statusText.Text = string.Format("Replaced {0} instances.", finder.replaceAll(findTextBox.Text, replaceTextBox.Text));
        }

        /// <summary>
        /// Public so the host can raise the Close event too, just as the close button does.
        /// </summary>
        public void CloseRequested()
        {
            this.OnClose(new RoutedEventArgs());
        }
    }
}
