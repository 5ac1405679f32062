/*
 * Keeps editable copies of the auto-save settings held by an AutoSaveModel. The constructor loads
 * them through ResetChanges, and SaveChanges writes them back. Each setter raises a change
 * notification only when the value actually changes. The IDataErrorInfo indexer checks
 * UnitsBetweenSaves and also clamps it into range.
 */
using System;
using System.ComponentModel;
using ImmerseLib.Model;

namespace ImmerseLib.ViewModel
{
    /// <summary>
    /// A view model for accessing various autosave settings.
    /// Includes a list of possible unit types, for use in drop down menus.
    /// </summary>
    class AutoSaveSettingsViewModel : SettingsViewModelBase, IDataErrorInfo
    {
        bool _isActive;
        int _unitsBetweenSaves = 10;
        /// <summary>
        /// The unit type is kept as the name of a SaveProtocol member rather than as the enum
        /// value, so it can be compared with the strings in UnitTypes.
        /// </summary>
        string _unitType = Enum.GetName(SaveProtocol.Minutes.GetType(), SaveProtocol.Minutes);
        string _backupDir = "";

        AutoSaveModel _autoSaveModel;

        public int UnitsBetweenSaves
        {
            get { return _unitsBetweenSaves; }
            set
            {
                if(_unitsBetweenSaves != value) {
                    _unitsBetweenSaves = value;
                    OnNotifyPropertyChanged("UnitsBetweenSaves");
                }
            }
        }

        /// <summary>
        /// Get all available save types
        /// </summary>
        public string[] UnitTypes
        {
            // Lists the name of every SaveProtocol member; the type is taken from a sample value.
            get { return Enum.GetNames(SaveProtocol.Minutes.GetType()); }
        }

        public string UnitType
        {
            get { return _unitType; }
            set
            {
                if(_unitType != value) {
                    _unitType = value;
                    OnNotifyPropertyChanged("UnitType");
                }
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if(_isActive != value) {
                    _isActive = value;
                    OnNotifyPropertyChanged("IsActive");
                }
            }
        }

        public string BackupDir
        {
            get { return _backupDir; }
            set
            {
                // The static string.Equals accepts null on either side, so a null BackupDir from
                // the model does not throw.
                if(!string.Equals(_backupDir, value)) {
                    _backupDir = value;
                    OnNotifyPropertyChanged("BackupDir");
                }
            }
        }

        public AutoSaveSettingsViewModel(AutoSaveModel autoSaveModel)
        {
            _autoSaveModel = autoSaveModel;
            ResetChanges();
        }


        #region SettingsViewModelBase Members

        public override void ResetChanges()
        {
            IsActive = _autoSaveModel.IsActive;
            // The model's enum value is turned into its member name so it matches one of the
            // UnitTypes entries.
            UnitType = Enum.GetName(_autoSaveModel.UnitType.GetType(), _autoSaveModel.UnitType);
            UnitsBetweenSaves = _autoSaveModel.UnitsBetweenSaves;
            BackupDir = _autoSaveModel.BackupDir;
        }

        public override void SaveChanges()
        {
            _autoSaveModel.IsActive = IsActive;

            SaveProtocol paramType;
            // The return value is ignored. If UnitType is not an exact, case-sensitive member
            // name, paramType keeps default(SaveProtocol), and that value is stored.
            Enum.TryParse<SaveProtocol>(UnitType, out paramType);
            _autoSaveModel.UnitType = paramType;

            _autoSaveModel.UnitsBetweenSaves = UnitsBetweenSaves;
            _autoSaveModel.BackupDir = BackupDir;
        }
        #endregion

        #region IDataErrorInfo Member

        /// <summary>
        /// This returns the error message for the property with the 
        /// given name. 
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if(columnName == "UnitsBetweenSaves") {
                    // Values outside 1 to 500 produce the message and are clamped. For example, 0
                    // becomes 1 and 750 becomes 500. The setter then raises another
                    // UnitsBetweenSaves notification from inside this getter.
                    if(UnitsBetweenSaves < 1 || UnitsBetweenSaves > 500) {
                        result = "Input limited to 1-500";
                        if(UnitsBetweenSaves < 1) UnitsBetweenSaves = 1;
                        else UnitsBetweenSaves = 500;
                    }
                }
                return result;
            }
        }

        public string Error
        {
            get
            {
                // No object-level error is ever reported; validation happens only per property.
                return null;
            }
        }

        #endregion
    }
}
