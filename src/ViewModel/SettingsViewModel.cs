/*
 * Holds editable application settings whose changes can be reset or saved. SettingsViewModel holds
 * three sub-viewmodels and several settings of its own. The constructor snapshots the stored page
 * sizes and sound state into _original fields, and ResetChanges then copies them into the live
 * properties. Page width and margin setters write to AppSettings at once, and the sound setters
 * apply to the SoundTheme at once. ResetChanges undoes edits by writing the snapshots back, while
 * SaveChanges stores the two booleans and moves the snapshots forward; both calls are forwarded to
 * each sub-viewmodel.
 */
using System;
using System.Collections.Generic;
using ChooseFontDialog;
using ImmerseLib.Model;
using System.Windows.Media;
using ImmerseLib.Model.Settings;

namespace ImmerseLib.ViewModel
{
    public abstract class SettingsViewModelBase : ViewModelBase
    {
        public abstract void ResetChanges();
        public abstract void SaveChanges();
    }

    /// <summary>
    /// The collective viewmodel for all the various settings
    /// </summary>
    class SettingsViewModel : SettingsViewModelBase
    {
        #region Sub ViewModels

        private AutoSaveSettingsViewModel _autoSaveViewModel;
        private SpellCheckSettingsViewModel _spellCheckViewModel;
        private VisualThemeViewModel _visualThemeViewModel;

        /// <summary>
        /// Refers to the Backup (autosave) Settings View Model
        /// </summary>
        public AutoSaveSettingsViewModel AutoSaveViewModel
        {
            get { return _autoSaveViewModel; }
        }

        /// <summary>
        /// Refers to the SpellCheck Settings ViewModel
        /// </summary>
        public SpellCheckSettingsViewModel SpellCheckViewModel
        {
            get { return _spellCheckViewModel; }
        }

        /// <summary>
        /// Refers to the Visual Theme Settings ViewModel.
        /// </summary>
        public VisualThemeViewModel VisThemeViewModel
        {
            get { return _visualThemeViewModel; }
        }

        #endregion

        #region Setting getters and setters

        private bool _fileResume;
        /// <summary>
        /// Resume last files at file load
        /// </summary>
        public bool FileResume
        {
            get
            {
                return _fileResume;
            }
            set
            {
                // Notifies only on an actual change, so assigning the same value during a reset
                // raises nothing.
                if (value != _fileResume)
                {
                    _fileResume = value;
                    OnNotifyPropertyChanged("FileResume");
                }
            }
        }

        private bool _updateCheck;
        /// <summary>
        /// At start-up, check for updates
        /// </summary>
        public bool UpdateCheck
        {
            get
            {
                return _updateCheck;
            }
            set
            {
                if (value != _updateCheck)
                {
                    _updateCheck = value;
                    OnNotifyPropertyChanged("UpdateCheck");
                }
            }
        }

        /// <summary>
        /// Each _original field is the snapshot ResetChanges restores; the other field holds the
        /// value currently shown.
        /// </summary>
        private int _originalPageWidth, _pageWidth;
        /// <summary>
        /// Gets or sets the Page width
        /// </summary>
        public int PageWidth
        {
            get { return _pageWidth; }
            set
            {
                if (value != _pageWidth)
                {
                    _pageWidth = value;
                    OnNotifyPropertyChanged("PageWidth");
                    // Written straight to AppSettings under lineWidth rather than in SaveChanges,
                    // so the new width is in the settings as soon as it is edited.
                    AppSettings.instance.setValue("lineWidth", _pageWidth);
                }
            }
        }

        private int _originalPageMargin, _pageMargin;
        public int PageMargin
        {
            get { return _pageMargin; }
            set
            {
                if (value != _pageMargin)
                {
                    _pageMargin = value;
                    OnNotifyPropertyChanged("PageMargin");
                    AppSettings.instance.setValue("pageMargin", _pageMargin);
                }
            }
        }

        private SoundTheme _sTheme;

        /// <summary>
        /// Gets a collection of names of the available sound themes
        /// </summary>
        public IEnumerable<string> SoundThemes
        {
            get { return _sTheme.getAvailableThemes(); }
        }

        private string _originalSoundTheme;

        private string _currSoundTheme;
        /// <summary>
        /// Gets or sets the last applied sound Theme.
        /// </summary>
        public string CurrSoundTheme
        {
            get { return _currSoundTheme; }
            set
            {
                if (!value.Equals(_currSoundTheme))
                {
                    _currSoundTheme = value;
                    OnNotifyPropertyChanged("CurrSoundTheme");
                    // The theme is activated immediately, before any save.
                    _sTheme.setActiveTheme(_currSoundTheme);

                    // The long demo plays only for user changes. It never plays while ResetChanges
                    // runs, and never when the chosen option is SoundTheme.NoSoundsOption.
                    if (!resetting && !_currSoundTheme.Equals(SoundTheme.NoSoundsOption))
                    {
                        _sTheme.playLongDemo();
                    }
                }
            }
        }

        private int _originalSoundVolume, _soundVolume;
        /// <summary>
        /// Gets or sets the sound volume to use
        /// </summary>
        public int SoundVolume
        {
            get { return _soundVolume; }
            set
            {
                if (value != _soundVolume)
                {
                    _soundVolume = value;
                    OnNotifyPropertyChanged("SoundVolume");
                    // The volume goes to the SoundTheme as it changes; SaveChanges later reads the
                    // stored volume back from it.
                    _sTheme.SetVolume(_soundVolume);
                }
            }
        }

        #endregion

        public SettingsViewModel(AutoSaveModel autoSaveModel, SpellCheckSettingsViewModel spellCheckViewModel, VisualThemeViewModel vTheme, SoundTheme sTheme)
        {
            _autoSaveViewModel = new AutoSaveSettingsViewModel(autoSaveModel);
            _spellCheckViewModel = spellCheckViewModel;
            _visualThemeViewModel = vTheme;
            _sTheme = sTheme;
            // Snapshots are taken before ResetChanges so that it has values to apply.
            _originalSoundTheme = _sTheme.getActiveTheme();
            _originalSoundVolume = _sTheme.GetVolume();
            _originalPageMargin = AppSettings.instance.getInt("pageMargin");
            _originalPageWidth = AppSettings.instance.getInt("lineWidth");

            // The backing fields start at their defaults, so most assignments here count as
            // changes. For example, a stored lineWidth of 600 against a field of 0 fires the
            // PageWidth setter, which writes 600 back to AppSettings.
            ResetChanges();
        }

        public override void ResetChanges()
        {
            // Set for the duration of the reset so the CurrSoundTheme setter plays no demo.
            resetting = true;
            
            // These two are reread from AppSettings rather than snapshotted, because they are
            // written there only in SaveChanges.
            this.UpdateCheck = AppSettings.instance.getBool("startupUpdChck");
            FileResume = AppSettings.instance.getBool("fileResume");
            PageMargin = _originalPageMargin;
            PageWidth = _originalPageWidth;
            CurrSoundTheme = _originalSoundTheme;
            SoundVolume = _originalSoundVolume;


            _autoSaveViewModel.ResetChanges();
            _spellCheckViewModel.ResetChanges();
            _visualThemeViewModel.ResetChanges();

            resetting = false;
        }

        public override void SaveChanges()
        {
            // Only these two values are written here; until now they lived only in the fields.
            AppSettings.instance.setValue("fileResume", _fileResume);
            AppSettings.instance.setValue("startupUpdChck", _updateCheck);

            // Width and margin were already written by their setters; here they become the
            // snapshots a later ResetChanges returns to.
            _originalPageWidth = PageWidth;
            _originalPageMargin = PageMargin;

            _autoSaveViewModel.SaveChanges();
            _spellCheckViewModel.SaveChanges();
            _visualThemeViewModel.SaveChanges();

            // The sound snapshots are read back from the SoundTheme, which already holds the
            // applied theme and volume.
            _originalSoundTheme = _sTheme.getActiveTheme();
            _originalSoundVolume = _sTheme.GetVolume();
        }

        /// <summary>
        /// True only inside ResetChanges.
        /// </summary>
        private bool resetting = false;
    }
}
