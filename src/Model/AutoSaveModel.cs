/*
 * Tracks three kinds of progress toward the next autosave at once: a one-minute timer counts
 * minutes, and each content change compares the word and paragraph counts with those taken at the
 * last reset. The chosen unit decides which comparison can trigger a save. A save or a new
 * document resets all three counts. The settings are read from AutoSaveSettings on every access,
 * so a change takes effect at the next tick or edit.
 */
using System;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using ImmerseLib.Model.Settings;

namespace ImmerseLib.Model
{
    /// <summary>
    /// Saves the open document to its autosave file once the chosen number of minutes, words or
    /// paragraphs has passed since the last autosave. Only a document that has a file name and is
    /// edited is saved. The settings are kept by AutoSaveSettings.
    /// </summary>
    public class AutoSaveModel : BaseModel
    {
        /// <summary>
        /// Holds the autosave model constructed most recently.
        /// </summary>
        public static AutoSaveModel instance;

        private DocumentModel _docModel;
        private DispatcherTimer _timer = new DispatcherTimer();
        private int _minutesSinceSave;
        private int _wordCountAtSave;
        private int _paragraphCountAtSave;

        public AutoSaveModel(DocumentModel docModel)
        {
            _docModel = docModel;
            _docModel.DocumentChange += docModel_DocumentChange;
            _docModel.DocumentContentChange += docModel_DocumentContentChange;
            startCounting();

            // Minutes are counted in timer ticks since the last reset, not read from the clock.
            _timer.Interval = TimeSpan.FromMinutes(1);
            _timer.Tick += timer_Tick;
            _timer.Start();

            instance = this;
        }

        #region Settings

        public bool IsActive
        {
            get { return AutoSaveSettings.Instance.getBool(AutoSaveSettings.CFG_AUTO_SAVE_ACTIVE); }
            set
            {
                AutoSaveSettings.Instance.setValue(AutoSaveSettings.CFG_AUTO_SAVE_ACTIVE, value);
                OnNotifyPropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// Stored by its enum name; a name that doesn't parse reads as Minutes.
        /// </summary>
        public SaveProtocol UnitType
        {
            get
            {
                SaveProtocol unitType;
                Enum.TryParse<SaveProtocol>(AutoSaveSettings.Instance.getString(AutoSaveSettings.CFG_AUTO_SAVE_UNIT_TYPE), out unitType);
                return unitType;
            }
            set
            {
                AutoSaveSettings.Instance.setValue(AutoSaveSettings.CFG_AUTO_SAVE_UNIT_TYPE, value.ToString());
                OnNotifyPropertyChanged("UnitType");
            }
        }

        public int UnitsBetweenSaves
        {
            get { return AutoSaveSettings.Instance.getInt(AutoSaveSettings.CFG_AUTO_SAVE_UNITS); }
            set
            {
                AutoSaveSettings.Instance.setValue(AutoSaveSettings.CFG_AUTO_SAVE_UNITS, value);
                OnNotifyPropertyChanged("UnitsBetweenSaves");
            }
        }

        public string BackupDir
        {
            get { return AutoSaveSettings.Instance.getString(AutoSaveSettings.CFG_BACKUP_DIR); }
            set
            {
                AutoSaveSettings.Instance.setValue(AutoSaveSettings.CFG_BACKUP_DIR, value);
                OnNotifyPropertyChanged("BackupDir");
            }
        }

        #endregion

        private void timer_Tick(object sender, EventArgs e)
        {
            // The counter rises on every tick whatever the unit is, but only the Minutes unit
            // checks it; with 5 units, a save is tried on the fifth tick after a reset.
            _minutesSinceSave++;
            if (UnitType == SaveProtocol.Minutes && _minutesSinceSave >= UnitsBetweenSaves)
            {
                autoSave();
            }
        }

        private void docModel_DocumentContentChange(object sender, DocumentChangeEventArgs e)
        {
            // The absolute difference lets deletions count as well; 1000 words at the reset and
            // 950 now differ by 50, which triggers a save when the units are 50 or fewer.
            if ((UnitType == SaveProtocol.Words && Math.Abs(_docModel.WordCount - _wordCountAtSave) >= UnitsBetweenSaves)
                || (UnitType == SaveProtocol.Paragraphs && Math.Abs(_docModel.ParagraphCount - _paragraphCountAtSave) >= UnitsBetweenSaves))
            {
                autoSave();
            }
        }

        private void docModel_DocumentChange(object sender, EventArgs e)
        {
            startCounting();
        }

        private void autoSave()
        {
            // When the save is skipped the counts are not reset, so under Minutes every later tick
            // tries again.
            if (IsActive && !String.IsNullOrEmpty(_docModel.CurrFileName) && _docModel.DocEdited)
            {
                // The save goes to the autosave file name, not to the document's own file.
                _docModel.saveDocument(_docModel.AutoSaveFileName);
                startCounting();
            }
        }

        /// <summary>
        /// The units are counted from here until the next autosave.
        /// </summary>
        private void startCounting()
        {
            _minutesSinceSave = 0;
            _wordCountAtSave = _docModel.WordCount;
            _paragraphCountAtSave = _docModel.ParagraphCount;
        }
    }
}
