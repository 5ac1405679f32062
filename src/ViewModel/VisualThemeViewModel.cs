/*
 * Holds the editor's colours and font for the active theme, and turns each colour into the brushes
 * the views bind to. The colour setters rebuild their brushes and raise change notices only when
 * the value really changes. updateThemeValues pushes every stored theme value through those
 * setters, so loading or switching a theme refreshes all brushes in one pass. The single shared
 * instance reads from the VisualTheme store when it is built and remembers the active theme name,
 * so ResetChanges can switch back after a cancel and SaveChanges moves that restore point. Font
 * family and size are written back to the store as they change, but colours reach it only through
 * saveTheme.
 */
using ImmerseLib.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Controls;

namespace ImmerseLib.ViewModel
{
    public class VisualThemeViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Store through which every theme read, write, switch and listing goes. It is set once in
        /// the constructor, before any value is loaded.
        /// </summary>
        private VisualTheme _vt;
        /// <summary>
        /// Theme name that ResetChanges restores. It is captured at construction and replaced by
        /// SaveChanges.
        /// </summary>
        private string _originalVisualTheme;

        private Color _pageColor;
        public Color PageColor
        {
            get { return _pageColor; }
            set
            {
                // An equal colour is ignored, so reloading a theme with the same page colour keeps
                // the existing brushes and raises no notice.
                if (!value.Equals(_pageColor))
                {
                    _pageColor = value;
                    // Brushes are rebuilt before the PageColor notice, so a listener reacting to
                    // that notice already sees the new brushes.
                    updatePageColors();
                    OnNotifyPropertyChanged("PageColor");
                }
            }
        }

        private SolidColorBrush _pageBrush;
        public SolidColorBrush PageBrush
        {
            get { return _pageBrush; }
            private set
            {
                _pageBrush = value;
                OnNotifyPropertyChanged("PageBrush");
            }
        }

        private SolidColorBrush _pageContrastLowBrush;
        public SolidColorBrush PageContrastLowBrush
        {
            get { return _pageContrastLowBrush; }
            private set
            {
                _pageContrastLowBrush = value;
                OnNotifyPropertyChanged("PageContrastLowBrush");
            }
        }

        private SolidColorBrush _pageContrastMedBrush;
        public SolidColorBrush PageContrastMedBrush
        {
            get { return _pageContrastMedBrush; }
            private set
            {
                _pageContrastMedBrush = value;
                OnNotifyPropertyChanged("PageContrastMedBrush");
            }
        }

        private SolidColorBrush _pageContrastHighBrush;
        public SolidColorBrush PageContrastHighBrush
        {
            get { return _pageContrastHighBrush; }
            private set
            {
                _pageContrastHighBrush = value;
                OnNotifyPropertyChanged("PageContrastHighBrush");
            }
        }

        /// <summary>
        /// Strengths passed to the luminance contrast helper for the low, medium and high brushes
        /// of both the page and background colours. They rise from low to high.
        /// </summary>
        private double lowContrast  = 0.2;
        private double medContrast  = 0.35;
        private double highContrast = 0.49;

        private Color _backgroundColor;
        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                if (!value.Equals(_backgroundColor))
                {
                    _backgroundColor = value;
                    updateBackgroundColors();
                    OnNotifyPropertyChanged("BackgroundColor");
                }
            }
        }

        private SolidColorBrush _backgroundBrush;
        public SolidColorBrush BackgroundBrush
        {
            get { return _backgroundBrush; }
            private set
            {
                _backgroundBrush = value;
                OnNotifyPropertyChanged("BackgroundBrush");
            }
        }

        private Pen _selectionBorderPen;
        public Pen SelectionBorderPen
        {
            get { return _selectionBorderPen; }
            private set
            {
                _selectionBorderPen = value;
                OnNotifyPropertyChanged("SelectionBorderPen");
            }
        }

        private SolidColorBrush _backgroundContrastLowBrush;
        public SolidColorBrush BackgroundContrastLowBrush
        {
            get { return _backgroundContrastLowBrush; }
            private set
            {
                _backgroundContrastLowBrush = value;
                // Each time the low background contrast brush is replaced, the selection border
                // pen is rebuilt from it at a thickness of 1.0, so the pen always follows the
                // background colour.
                SelectionBorderPen = new Pen(_backgroundContrastLowBrush, 1.0);
                OnNotifyPropertyChanged("BackgroundContrastLowBrush");
            }
        }

        private SolidColorBrush _backgroundContrastMedBrush;
        public SolidColorBrush BackgroundContrastMedBrush
        {
            get { return _backgroundContrastMedBrush; }
            private set
            {
                _backgroundContrastMedBrush = value;
                OnNotifyPropertyChanged("BackgroundContrastMedBrush");
            }
        }

        private SolidColorBrush _backgroundContrastHighBrush;
        public SolidColorBrush BackgroundContrastHighBrush
        {
            get { return _backgroundContrastHighBrush; }
            private set
            {
                _backgroundContrastHighBrush = value;
                OnNotifyPropertyChanged("BackgroundContrastHighBrush");
            }
        }

        private SolidColorBrush _backgroundComplementaryBrush;
        public SolidColorBrush BackgroundComplementaryBrush
        {
            get { return _backgroundComplementaryBrush; }
            private set
            {
                _backgroundComplementaryBrush = value;
                OnNotifyPropertyChanged("BackgroundComplementaryBrush");
            }
        }

        /// <summary>
        /// Inclusive bounds for FontSize. The setter drops any value outside 1 to 150.
        /// </summary>
        private const double FontSizeMax = 150;
        private const double FontSizeMin = 1;

        private Color _editorFontColor;
        public Color EditorFontColor
        {
            get { return _editorFontColor; }
            set
            {
                if (!value.Equals(_editorFontColor))
                {
                    _editorFontColor = value;
                    updateFontColors();
                    OnNotifyPropertyChanged("EditorFontColor");
                }
            }
        }

        private SolidColorBrush _editorFontBrush;
        public SolidColorBrush EditorFontBrush
        {
            get { return _editorFontBrush; }
            private set
            {
                _editorFontBrush = value;
                OnNotifyPropertyChanged("EditorFontBrush");
            }
        }

        /// <summary>
        /// Collection of all available themes in the settings. Read only
        /// </summary>
        public ObservableCollection<string> VisualThemes
        {
            get { return _vt.getAvailableThemes(); }
        }

        private string _currVisualTheme;
        public string CurrVisualTheme
        {
            get { return _currVisualTheme; }
            set
            {
                // The incoming name must not be null, because Equals is called on it.
                if (!value.Equals(_currVisualTheme))
                {


                    _currVisualTheme = value;
                    // Switching the stored theme reloads every colour and font value through
                    // updateThemeValues.
                    setActiveTheme(_currVisualTheme);
                    OnNotifyPropertyChanged("CurrVisualTheme");
                }
            }
        }

        private System.Windows.Media.FontFamily _fontFamily;
        public System.Windows.Media.FontFamily FontFamily
        {
            get { return _fontFamily; }
            set 
            {
                // A null family is ignored and the previous one is kept. A new family is written
                // to the store straight away.
                if (value != null && !value.Equals(_fontFamily))
                {
                    _fontFamily = value;
                    _vt.setValue("editorFont", _fontFamily);
                    OnNotifyPropertyChanged("FontFamily");
                }
            }
        }

        private Double _fontSize;
        public Double FontSize
        {
            get { return _fontSize; }
            set
            {
                if (!value.Equals(_fontSize))
                {
                    // Out-of-range sizes are dropped silently: 200 or 0.5 leaves the old size in
                    // place and raises no notice, while exactly 150 or 1 is accepted.
                    if (value <= FontSizeMax && value >= FontSizeMin)
                    {
                        _fontSize = value;
                        OnNotifyPropertyChanged("FontSize");

                        // The accepted size goes to the store only after listeners have been told
                        // of it.
                        _vt.setValue("editorFontSize", _fontSize);                        
                    }
                }
            }
        }

        /// <summary>
        /// Make VisualThemeViewModel a singleton, meaning that only one instance can ever exist
        /// </summary>
        #region "Singleton Props/Methods/Variables"

        private static readonly VisualThemeViewModel instance = new VisualThemeViewModel();
                
        /// <summary>
        /// Retrieves the single instance of the viewmodel
        /// </summary>
        public static VisualThemeViewModel Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Private, so the static instance field is the only way to get an instance; that instance
        /// is created when the class is first used.
        /// </summary>
        private VisualThemeViewModel() 
        {
            Logger.Log(LogLevel.Info, "VisualThemeVM initialising...");

            // _vt must be assigned before updateThemeValues runs, because the property setters it
            // calls read from or write to the store.
            _vt = VisualTheme.Instance;
            _vt.SettingsChange += _vt_SettingsChange;

            _originalVisualTheme = _vt.getActiveTheme();
            //retrieve the original value that, in case of a cancelled dialog,
            //will allow reversion

            updateThemeValues();

            Logger.Log(LogLevel.Info, "VisualThemeVM initialised.");
        }

        private void updatePageColors()
        {
            // Each call creates new brush objects rather than changing the old ones, and every
            // assignment raises its own notice.
            PageBrush = new SolidColorBrush(_pageColor);
            PageContrastLowBrush = new SolidColorBrush(Utils.getLuminanceContrastColor(lowContrast,_pageColor));
            PageContrastMedBrush = new SolidColorBrush(Utils.getLuminanceContrastColor(medContrast, _pageColor));
            PageContrastHighBrush = new SolidColorBrush(Utils.getLuminanceContrastColor(highContrast, _pageColor));
        }

        private void updateBackgroundColors()
        {
            BackgroundBrush = new SolidColorBrush(_backgroundColor);
            // Setting the low contrast brush here also replaces SelectionBorderPen, so one
            // background change raises notices for five brushes and the pen.
            BackgroundComplementaryBrush = new SolidColorBrush(Utils.getComplementaryColor(_backgroundColor));
            BackgroundContrastLowBrush = new SolidColorBrush(Utils.getLuminanceContrastColor(lowContrast,_backgroundColor));
            BackgroundContrastMedBrush = new SolidColorBrush(Utils.getLuminanceContrastColor(medContrast,_backgroundColor));
            BackgroundContrastHighBrush = new SolidColorBrush(Utils.getLuminanceContrastColor(highContrast,_backgroundColor));
        }

        private void updateFontColors()
        {
            EditorFontBrush = new SolidColorBrush(_editorFontColor);
        }

        /// <summary>
        /// Retrieves all theme values from the active theme
        /// </summary>
        private void updateThemeValues()
        {
            // Assigning through the properties rather than the fields is what rebuilds the brushes
            // and notifies bindings. A colour equal to the current one is skipped.
            PageColor           = _vt.getColor("pageColour");
            BackgroundColor     = _vt.getColor("backgroundColour");
            EditorFontColor = _vt.getColor("editorColour");

            // A stored size outside 1 to 150 is ignored, which leaves the previous size (0 before
            // the first valid load). Both font setters write the value they have just read
            // straight back to the store.
            FontSize   = _vt.getDouble("editorFontSize");
            FontFamily = _vt.getFontFamily("editorFont");

        }

        /// <summary>
        /// Re-reads all theme values whenever it is invoked, so the brushes follow the settings.
        /// </summary>
        void _vt_SettingsChange(object sender, EventArgs e)
        {
            Logger.Log(LogLevel.Info, LogCategory.UserInput, "Theme settings changed.");
            updateThemeValues();
        }
        
        /// <summary>
        /// Sets the active visual theme
        /// </summary>
        /// <param name="themeName"></param>
        public void setActiveTheme(string themeName)
        {
            //prevent redundant updates
            if (!themeName.Equals(_vt.ActiveThemeName))
            {
                // The CurrVisualTheme field follows the switch too, because nextTheme and
                // previousTheme call this method directly and ResetChanges compares against it.
                _vt.setActiveTheme(themeName);
                _currVisualTheme = themeName;
                updateThemeValues();
            }
        }

        internal System.Collections.IEnumerable getAvailableThemes()
        {
            return _vt.getAvailableThemes();
        }

        internal int getActiveIndex()
        {
            return _vt.getActiveIndex();
        }

        internal void deleteTheme(string themeName)
        {
            _vt.deleteTheme(themeName);
            _vt.save();
        }

        internal void copyCurrentThemeAs(string themeName)
        {
            _vt.copyCurrentThemeAs(themeName);
            _vt.save();
        }

        internal void renameTheme(string oldName, string newName)
        {
            _vt.renameTheme(oldName, newName);
            _vt.save();
        }

        internal void saveTheme()
        {
            // Writes the current values under the same keys that updateThemeValues reads, so a
            // later load returns exactly what was saved here.
            _vt.setValue("editorFont", FontFamily);
            _vt.setValue("editorFontSize", FontSize);

            _vt.setValue("editorColour",      EditorFontColor);
            _vt.setValue("backgroundColour",  BackgroundColor);
            _vt.setValue("pageColour",        PageColor);
            _vt.save();
        }

        internal void resetTheme()
        {
            // The store is reloaded first, so updateThemeValues then picks up the reloaded values
            // rather than the in-memory edits.
            _vt.reload();
            updateThemeValues();
        }

        /// <summary>
        /// Selects the next theme in the collection
        /// </summary>
        public void nextTheme()
        {
            int index = _vt.getActiveIndex();
            ObservableCollection<string> themes = _vt.getAvailableThemes();
            // Wraps past the end: with three themes and index 2, the next index is 3, which resets
            // to 0.
            index++;
            if (index >= themes.Count)
            {
                index = 0;
            }
            setActiveTheme(themes[index]);
        }
        
        /// <summary>
        /// Selects the previous theme in the collection
        /// </summary>
        public void previousTheme()
        {
            int index = _vt.getActiveIndex();
            ObservableCollection<string> themes = _vt.getAvailableThemes();
            // Wraps past the start: index 0 becomes -1 and then Count - 1, which is 2 for three
            // themes.
            index--;
            if (index < 0)
            {
                index = themes.Count - 1;
            }
            setActiveTheme(themes[index]);
        }

        /// <summary>
        /// Method for setting the visual theme when any dialog instance containing the viewmodel is cancelled.
        /// </summary>
        public override void ResetChanges()
        {
            // Goes through the property setter, which switches themes only when the name differs
            // from the stored current name.
            CurrVisualTheme = _originalVisualTheme;
        }

        /// <summary>
        /// Method for setting the visual theme once the dialog instance is saved, i.e. OK is pressed.
        /// </summary>
        public override void SaveChanges()
        {
            // Makes the theme now active the new restore point, so a later cancel returns here
            // rather than to the theme loaded at startup.
            _originalVisualTheme = _vt.getActiveTheme();
        }        
    }
}
