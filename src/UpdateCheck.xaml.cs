/*
 * Displays the progress and outcome of an update check kept in an UpdateCheckViewModel. The window
 * follows the viewmodel's State property and detaches its handler when closed. It starts a check
 * only when the viewmodel is Idle, and otherwise shows whatever state the viewmodel has already
 * reached. setState may be called from any thread and hops onto the window's dispatcher before
 * touching controls. When an update exists, the action button opens the viewmodel's download URL
 * and closes the window.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ImmerseLib.Util;
using ImmerseLib.ViewModel;

namespace ImmerseLib
{
    /// <summary>
    /// Interaction logic for UpdateCheck.xaml
    /// </summary>
    public partial class UpdateCheck : System.Windows.Window
    {
        UpdateCheckViewModel UpdateVM;

        /// <summary>
        /// Creates a new update-check window, using a viewmodel of its own
        /// </summary>
        public UpdateCheck() : this(new UpdateCheckViewModel())
        { }

        /// <summary>
        /// Creates a new update-check window, using the given viewmodel
        /// </summary>
        /// <param name="updateCheckViewModel"></param>
        public UpdateCheck(UpdateCheckViewModel updateCheckViewModel)
        {
            InitializeComponent();
            actionButton.Click += actionButton_Click; //we want to re-use the button
            closeButton.Click += closeButton_Click;

            UpdateVM = updateCheckViewModel;
            UpdateVM.PropertyChanged += UpdateVM_PropertyChanged; //we need status updates
            // The viewmodel can be passed in and shared, so detaching on close stops it from
            // calling setState on a closed window and from keeping this window referenced.
            Closed += (s, e) => UpdateVM.PropertyChanged -= UpdateVM_PropertyChanged;

            //Now initiate the check if we don't have one running already, and initialize with the
            //correct state if it is the case.
            if (UpdateVM.State == CheckingState.Idle)
            {
                // Starting the check changes State, and the resulting PropertyChanged
                // notifications drive the UI updates through setState.
                UpdateVM.startUpdateCheck();
            }
            else
            {
                // A check that is already running or finished is joined instead of restarted, so
                // the display matches its current state right away.
                setState(UpdateVM.State);
            }
        }

        /// <summary>
        /// Handle events of the ViewModel
        /// </summary>
        void UpdateVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property notifications are ignored; only State selects what the window shows.
            if (e.PropertyName.Equals("State"))
            {
                setState(UpdateVM.State);
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void actionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hands the URL to the default handler. Any exception from that is caught and
                // reported, and the window closes either way.
                Process.Start(UpdateVM.DownloadUrl);
            }
            catch
            {
                Utils.UserMessage_Error("ImmersEd has tried and failed to open your default browser. " +
                    "This can be caused by not having one set or by some virus-scanners. To download the latest version, please visit http://www.writerapps.example/immersed");
            }
            Close();
        }

        /// <summary>
        /// Sets what to display
        /// </summary>
        /// <param name="state"></param>
        private void setState(CheckingState state)
        {
            //for thread-safety
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                // Invoke is synchronous: the background caller waits while the same state is
                // reapplied on the UI thread, where this branch is skipped.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                                                                                   {
                                                                                       this.setState(state);
                                                                                   }));
            }
            else //now alter the ui
            {
                switch (state)
                {
                    case CheckingState.Idle:
                        //nothing to do
                        break;
                    // While retrieving, both buttons are hidden, so neither can be clicked until a
                    // result state arrives.
                    case CheckingState.Retrieving:
                        messageText.Text = "Checking for Updates...";
                        actionButton.Visibility = Visibility.Hidden;
                        closeButton.Visibility = Visibility.Hidden; 
                        break;
                    case CheckingState.NoUpdate:
                        messageText.Text = "You have the latest version of ImmersEd.";
                        actionButton.Visibility = Visibility.Hidden;
                        closeButton.Content = "Close";
                        closeButton.Visibility = Visibility.Visible; 
                        break;
                    // This is the only state that shows the action button. The version and change
                    // log come from the viewmodel, so they must be set before State becomes
                    // UpdateExists.
                    case CheckingState.UpdateExists:
                        this.messageText.Text = string.Format("Version {0} is available. It contains the following changes:", UpdateVM.UpdateVersion);
                        this.changeLog.Text = UpdateVM.ChangeLog;
                        actionPrompt.Text = "Would you like to get it?";

                        actionButton.Content = "Yes";
                        actionButton.Visibility = Visibility.Visible;

                        closeButton.Content = "Not Now";
                        closeButton.Visibility = Visibility.Visible;
                        break;
                    case CheckingState.ConnectionError:
                        messageText.Text = "ImmersEd could not contact the server, please try again later.";
                        actionButton.Visibility = Visibility.Hidden;
                        closeButton.Content = "Close";
                        closeButton.Visibility = Visibility.Visible; 
                        break;
                    default:
                        break;
                }
            }
        }


    }
}
