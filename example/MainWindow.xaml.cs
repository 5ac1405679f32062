/*
 * The example's one window: it does the host's part for the library. It joins the editor to a
 * document model, a sound theme and autosave, shows the status panels, and handles the file, find,
 * note, theme and window commands.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
using ImmerseLib;
using ImmerseLib.Model;
using ImmerseLib.View;
using ImmerseLib.View.Info;
using ImmerseLib.ViewModel;
using Microsoft.Win32;

namespace ImmersEdExample
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both the Open and the Save As dialogs use this filter: text and RTF files together as
        /// the first entry, then every file.
        /// </summary>
        private const string fileFilter = "Text and RTF files|*.txt;*.rtf|All files|*.*";

        /// <summary>
        /// The one document model that the editor, autosave, the notes panel and find all work on.
        /// </summary>
        private DocumentModel docModel;
        private SoundTheme soundTheme;
        private AutoSaveModel autoSave;
        private TextEditor textEditor;
        /// <summary>
        /// The find bar objects exist only while the find bar is open: Find_Executed creates them,
        /// and closeFind sets findControl and finder back to null.
        /// </summary>
        private FindControl findControl;
        private Finder finder;
        private FindBackgroundRenderer findRenderer;

        public MainWindow()
        {
            InitializeComponent();

            // The inner TextEditor is taken first because the document model is built around it.
            textEditor = editor.TheTextEditor;
            docModel = new DocumentModel(textEditor);
            editor.DocModel = docModel;
            soundTheme = new SoundTheme();
            editor.SoundTheme = soundTheme;
            // Kept in a field so that the settings window is handed this same autosave model.
            autoSave = new AutoSaveModel(docModel);

            // The editor's font family, size, text brush and background are bound to the shared
            // visual theme instance rather than copied from it once.
            VisualThemeViewModel theme = VisualThemeViewModel.Instance;
            textEditor.SetBinding(Control.FontFamilyProperty, new Binding("FontFamily") { Source = theme });
            textEditor.SetBinding(Control.FontSizeProperty, new Binding("FontSize") { Source = theme });
            textEditor.SetBinding(Control.ForegroundProperty, new Binding("EditorFontBrush") { Source = theme });
            textEditor.SetBinding(Control.BackgroundProperty, new Binding("PageBrush") { Source = theme });
            // The page width and margin come only from settings, so they are applied now and again
            // after every settings change.
            applyPageSize();
            AppSettings.instance.SettingsChange += (s, e) => applyPageSize();

            DocumentViewModel docVM = new DocumentViewModel(docModel);
            docVM.DisplayFileName = null;
            DataContext = docVM;
            // Panels appear in the order they are added; addPanel restores each panel's stored
            // config and saves it again on close.
            addPanel(new WordCountInfoBox { DataContext = docVM }, StatusInfo.CFG_STATUS_ITEM_WORDCOUNT);
            addPanel(new DateTimeInfoPanel(), StatusInfo.CFG_STATUS_ITEM_CLOCK);
            addPanel(new SessionTargetInfoPanel(new SessionTargetViewModel(), theme), StatusInfo.CFG_STATUS_ITEM_SESSIONTARGET);
            NotesInfoPanel notesPanel = new NotesInfoPanel(new DocumentNotesViewModel(docModel), theme);
            ReversibleStackPanel.SetConstrain(notesPanel, true);
            addPanel(notesPanel, StatusInfo.CFG_STATUS_ITEM_DOCUMENTNOTES);

            // The Finder is built on one document, so replacing the document closes the find bar
            // rather than leaving it searching the old text.
            docModel.DocumentChange += (s, e) => closeFind();
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Opens the file named on the command line, else the last file when resuming is on, else a
        /// new document (which also sets the encoding a text file is saved in), and
        /// checks for updates when it is on and a day has passed since the last check.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Index 0 holds the program path, so args[1] is the first real argument and any
            // further ones are ignored.
            string[] args = Environment.GetCommandLineArgs();
            // With an empty history this is null, and File.Exists(null) returns false, so startup
            // falls through to a new document.
            string lastFile = AppSettings.instance.getFileHistory().FirstOrDefault();
            if (args.Length > 1)
            {
                // A file named on the command line is opened even when resuming is on.
                docModel.loadDocument(args[1]);
            }
            else if (AppSettings.instance.getBool(AppSettings.CFG_FILE_RESUME) && File.Exists(lastFile))
            {
                docModel.loadDocument(lastFile);
            }
            else
            {
                docModel.NewDocument();
            }
            textEditor.Focus();

            DateTime lastCheck = AppSettings.instance.getDateTime(AppSettings.CFG_LAST_UPDATE_CHECK);
            // For example, a check 10 hours ago gives 36000 seconds, and a new check starts only
            // if that reaches MinimumUpdateCheckGapSecs.
            if (AppSettings.instance.getBool(AppSettings.CFG_STARTUP_UPDATE_CHECK)
                && (DateTime.Now - lastCheck).TotalSeconds >= AppSettings.MinimumUpdateCheckGapSecs)
            {
                UpdateCheckViewModel updateVM = new UpdateCheckViewModel();
                // The handler sees every property change of the check, but it opens the update
                // window only once the state reads UpdateExists, and it queues the opening on the
                // dispatcher.
                updateVM.PropertyChanged += (s, pe) =>
                {
                    if (updateVM.State == CheckingState.UpdateExists)
                    {
                        Dispatcher.BeginInvoke(new Action(() => new UpdateCheck(updateVM) { Owner = this }.Show()));
                    }
                };
                updateVM.startUpdateCheck();
            }
        }

        private void applyPageSize()
        {
            page.Width = AppSettings.instance.getLineWidth();
            // A single number gives the same margin on all four sides.
            page.Padding = new Thickness(AppSettings.instance.getPageMargin());
        }

        /// <summary>
        /// A panel's config string is read from its own section of statusinfo.ini and written back
        /// when the window closes.
        /// </summary>
        private void addPanel(BaseInfoPanel panel, string statusItem)
        {
            StatusInfo info = new StatusInfo(statusItem);
            if (info.hasValue("config"))
            {
                panel.setConfigString(info.getString("config"));
            }
            // Each call adds its own Closing handler, so every panel's config is saved when the
            // window closes.
            Closing += (s, e) =>
            {
                info.setValue("config", panel.getConfigString());
                info.save();
            };
            panels.Children.Add(panel);
        }

        #region File commands

        private void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            docModel.NewDocument();
        }

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = fileFilter };
            if (dialog.ShowDialog(this) == true)
            {
                docModel.loadDocument(dialog.FileName);
            }
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A document without a file name goes through Save As instead.
            if (String.IsNullOrEmpty(docModel.CurrFileName))
            {
                SaveAs_Executed(sender, e);
            }
            else
            {
                docModel.saveDocument(docModel.CurrFileName);
            }
        }

        private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog suggests the current file name, which is empty for a document that was
            // never saved.
            SaveFileDialog dialog = new SaveFileDialog { Filter = fileFilter, FileName = docModel.CurrFileName };
            if (dialog.ShowDialog(this) == true)
            {
                docModel.saveDocument(dialog.FileName);
            }
        }

        #endregion

        #region Find

        private void Find_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The find bar is built only on first use; later Find commands just return focus to
            // its text box.
            if (findControl == null)
            {
                finder = new Finder(docModel.Document);
                finder.FindUpdate += finder_FindUpdate;
                // The renderer is given the finder's found segments so that they are highlighted
                // behind the editor text.
                findRenderer = new FindBackgroundRenderer { FoundSegments = finder.foundSegments };
                textEditor.TextArea.TextView.BackgroundRenderers.Add(findRenderer);
                findControl = new FindControl(finder);
                findControl.Close += (s, ce) => closeFind();
                findBar.Children.Add(findControl);
            }
            findControl.FindTextBox.Focus();
        }

        private void FindNext_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (finder != null)
            {
                // The search starts at the end of the selection so the match just selected is not
                // found again; selection start 10 with length 5 gives offset 15.
                finder.findNext(textEditor.SelectionStart + textEditor.SelectionLength);
            }
        }

        private void FindPrev_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (finder != null)
            {
                // Searching backwards starts at the selection start, before the current match.
                finder.findPrev(textEditor.SelectionStart);
            }
        }

        private void finder_FindUpdate(object sender, RoutedEventArgs e)
        {
            // Each found segment is selected in turn, so the last one ends up selected and
            // scrolled into view.
            foreach (var segment in finder.foundSegments)
            {
                textEditor.Select(segment.StartOffset, segment.Length);
                textEditor.TextArea.Caret.BringCaretToView();
            }
        }

        private void closeFind()
        {
            if (findControl != null)
            {
                findBar.Children.Remove(findControl);
                // Removing the renderer clears the highlights, and nulling finder makes FindNext
                // and FindPrev do nothing until Find runs again.
                textEditor.TextArea.TextView.BackgroundRenderers.Remove(findRenderer);
                findControl = null;
                finder = null;
                textEditor.Focus();
            }
        }

        #endregion

        #region Editor commands

        private void CreateNote_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int start = textEditor.SelectionStart;
            // The close marker goes in first so that inserting the open marker cannot shift the
            // end offset; with start 5 and length 3 the close goes at 8, then the open at 5.
            docModel.Document.Insert(start + textEditor.SelectionLength, DocumentNotes.NoteClose);
            docModel.Document.Insert(start, DocumentNotes.NoteOpen);
        }

        private void JumpToOffset_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be an int, or the cast throws; an offset past the end is
            // clamped to the text length.
            textEditor.CaretOffset = Math.Min((int)e.Parameter, docModel.Document.TextLength);
            textEditor.TextArea.Caret.BringCaretToView();
            textEditor.Focus();
        }

        private void NextVisualTheme_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            VisualThemeViewModel.Instance.nextTheme();
        }

        private void PrevVisualTheme_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            VisualThemeViewModel.Instance.previousTheme();
        }

        #endregion

        #region Windows

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // The settings window shares this window's autosave model, spell check view model and
            // sound theme, and it is modal.
            new SettingsWindow(autoSave, editor.SpellCheckVM, soundTheme) { Owner = this }.ShowDialog();
        }

        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the settings and about windows, the update check window is modeless.
            new UpdateCheck { Owner = this }.Show();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow { Owner = this }.ShowDialog();
        }

        #endregion
    }
}
