/*
 * Keeps one process-wide set of editor theme settings in an ini source, where each section is a
 * named theme holding a font, a size and three colours. The private constructor loads the user
 * file, or else the installed copy. It then picks the section named by the application's
 * visualTheme setting, falling back to Default, fills in missing keys, saves to the user path and
 * builds the name list. Switching themes moves the KeySet listener to the new section, so edits
 * re-record the active name in AppSettings. The name list mirrors source.Configs and is rebuilt
 * after sections are added or renamed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using Nini.Config;
using System.Windows.Media;
using ImmerseLib.Util;
using ChooseFontDialog;

namespace ImmerseLib
{
    public class VisualTheme : SettingsBase
    {
        #region SettingsConstants

        /// <summary>
        /// Keys written inside every theme section; saveAsTheme copies exactly these five.
        /// </summary>
        internal const string CFG_EDITOR_FONT = "editorFont";
        internal const string CFG_EDITOR_FONT_SIZE = "editorFontSize";
        internal const string CFG_EDITOR_FONT_COLOR = "editorColour";
        internal const string CFG_PAGE_COLOR = "pageColour";
        internal const string CFG_BACKGROUND_COLOR = "backgroundColour";

        /// <summary>
        /// Section name used when no saved theme matches; the manager window keeps Delete disabled
        /// while it is selected.
        /// </summary>
        public static readonly string DefaultOption = "Default";

        #endregion

        //Store the configuration object for the current visual theme
        private IConfig activeConfig;

        #region SingletonImplementation
        //Singleton implementation
        private static string visConfigFile = "visualthemes.ini";
        /// <summary>
        /// Themes are always saved here in the user folder, even when they were first read from the
        /// install folder.
        /// </summary>
        private static string configFile = Path.Combine(
            AppFolders.Instance.UserConfigDirectory, visConfigFile);

        /// <summary>
        /// Declared after configFile, so the static path is already set when the constructor runs.
        /// </summary>
        private static readonly VisualTheme instance = new VisualTheme();

        public static VisualTheme Instance
        {
            get { return VisualTheme.instance; }
        }

        /// <summary>
        /// An explicit static constructor keeps the type from being marked beforefieldinit, so the
        /// instance is built on first use of the type.
        /// </summary>
        static VisualTheme() { }
        #endregion

        //Collection of available visual themes
        private ObservableCollection<String> themes = new ObservableCollection<String>();
        //Store the ini file source
        private IniConfigSource source = new IniConfigSource();

        /// <summary>
        /// Default Private Constructor.
        /// Read config from ini file.
        /// </summary>
        private VisualTheme()
        {
            Logger.Log(LogLevel.Info, "VisualTheme initialising...");
            // If neither file exists, the source stays empty and the Default section is created
            // below.
            if (File.Exists(configFile))
            {
                source.Load(configFile);
            }
            else if (File.Exists(Path.Combine(AppFolders.Instance.InstallConfigDirectory, visConfigFile)))
            {
                source.Load(Path.Combine(AppFolders.Instance.InstallConfigDirectory, visConfigFile));
            }

            Logger.Log(LogLevel.Info, "VisualTheme File Loading done");
            // The active name lives in AppSettings, not in this ini file, so it can name a section
            // that no longer exists; that case falls back to Default.
            string activeTheme = getActiveTheme();
            Logger.Log(LogLevel.Info, "VisualTheme saved theme: " + activeTheme);
            //Load configuration from source.
            if (source.Configs[activeTheme] != null)
            {
                activeConfig = source.Configs[activeTheme];
            }
            else
            {
                activeConfig = source.Configs[DefaultOption];
            }

            //If the config did not already exist then create it anew with default value settings.
            if (activeConfig == null)
            {
                // Reached only when neither the saved theme nor Default exists, as on a first run
                // with no ini files.
                activeConfig = source.AddConfig(DefaultOption);
            }

            //Set up config to default values if they don't already exist
            if (settingIsEmpty(CFG_EDITOR_FONT))
            {
                // Defaults are filled into whichever section became active, so a saved theme
                // missing a key gains the built-in value rather than Default's.
                this.setValue(CFG_EDITOR_FONT, new FontFamily("Courier New"));
            }

            if (settingIsEmpty(CFG_EDITOR_FONT_SIZE))
            {
                this.setValue(CFG_EDITOR_FONT_SIZE, 12d);
            }

            if (settingIsEmpty(CFG_EDITOR_FONT_COLOR))
            {
                this.setValue(CFG_EDITOR_FONT_COLOR, (Color)ColorConverter.ConvertFromString("#FF000000"));
            }

            if (settingIsEmpty(CFG_PAGE_COLOR))
            {
                this.setValue(CFG_PAGE_COLOR, (Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            }

            if (settingIsEmpty(CFG_BACKGROUND_COLOR))
            {
                this.setValue(CFG_BACKGROUND_COLOR, (Color)ColorConverter.ConvertFromString("#FF555555"));
            }

            //Save the config file as the default theme to a local source.
            setActiveTheme(activeConfig.Name);
            source.Save(configFile);
            populateThemes();

            //Add a listener for status change events
            AppSettings.instance.AppClosing += new AppClosingEventHandler(instance_AppClosing);
            Logger.Log(LogLevel.Info, "VisualTheme initialised...");
        }

        /// <summary>
        /// Records the active name in AppSettings, then writes all themes back to the ini file.
        /// </summary>
        void instance_AppClosing(object sender, EventArgs e)
        {
            recordActiveTheme(activeConfig);
            save();
        }

        private ConfigKeyEventHandler configChangeHandler;

        //Call when the visual theme has changed.  Save the change in the settings source
        void configChanged(object sender, EventArgs e)
        {
            // Runs on every key set in the active section; it only re-records the section name,
            // because the values are already stored in the source's section.
            recordActiveTheme(activeConfig);
        }

        #region ISettingsBase

        /// <summary>
        /// Sets the active configuration object.
        /// i.e. the new configuration is the one that receives the settings changed event.
        /// </summary>
        /// <param name="config"></param>
        private void setActiveConfig (IConfig config)
        {
            //If there the active config has changed
            if (configChangeHandler != null)
            {
                // Without detaching, edits to a theme that is no longer active would keep firing
                // configChanged. In the constructor the handler is still null, so nothing is
                // detached on the first switch.
                activeConfig.KeySet -= configChangeHandler;
            }
            //Set the new config to send config changed events
            configChangeHandler = new ConfigKeyEventHandler(configChanged);
            activeConfig = config;
            activeConfig.KeySet += configChangeHandler;
            // Raised after the swap, so listeners read values from the new section.
            OnSettingsChange(new EventArgs());
        }

        /// <summary>
        /// Updates the available themes list
        /// </summary>
        private void populateThemes()
        {
            // Clearing and refilling keeps the same collection instance, so bound list boxes see
            // the change; order follows the sections in the source.
            themes.Clear();
            foreach (IConfig config in source.Configs)
            {
                themes.Add(config.Name);
            }
        }

        public override IConfig getConfig()
        {
            return activeConfig;
        }
        public override IConfigSource getSource()
        {
            return source;
        }

        #endregion

        #region Visual Theme Configuration
        internal ObservableCollection<String> getAvailableThemes()
        {
            return themes;
        }

        internal bool themeExists(string theme)
        {
            return themes.IndexOf(theme) != -1;
        }

        internal int getActiveIndex()
        {
            // Returns -1 when the saved active name has no section.
            return themes.IndexOf(getActiveTheme());
        }

        internal string getActiveTheme()
        {
            return AppSettings.instance.getSetting("visualTheme");
        }

        internal void setActiveTheme(string themeName)
        {
            foreach (IConfig config in source.Configs)
            {
                if (config.Name.Equals(themeName))
                {
                    recordActiveTheme(config);
                    setActiveConfig(config);
                    break;
                }
            }
        }

        private void recordActiveTheme(IConfig config)
        {
            AppSettings.instance.setVisualTheme(config.Name);
        }

        /// <summary>
        /// Copies the five values this instance currently reports into the named section, creating
        /// it if needed, then rebuilds the list so a new name appears.
        /// </summary>
        internal void saveAsTheme(string themeName)
        {
            IConfig config;
            if (themeExists(themeName))
            {
                config = this.source.Configs[themeName];
            }
            else
            {
                config = source.AddConfig(themeName);
            }

            config.Set(CFG_EDITOR_FONT, this.getSetting(CFG_EDITOR_FONT));
            config.Set(CFG_EDITOR_FONT_SIZE, this.getSetting(CFG_EDITOR_FONT_SIZE));
            config.Set(CFG_EDITOR_FONT_COLOR, this.getSetting(CFG_EDITOR_FONT_COLOR));
            config.Set(CFG_PAGE_COLOR, this.getSetting(CFG_PAGE_COLOR));
            config.Set(CFG_BACKGROUND_COLOR, this.getSetting(CFG_BACKGROUND_COLOR));

            populateThemes();
        }

        internal void deleteTheme(string theme)
        {
            // Removes the name from the list directly instead of rebuilding it; the active section
            // is not changed here, so callers move the selection first.
            source.Configs.Remove(source.Configs[theme]);
            themes.Remove(theme);
        }

        internal void renameTheme(string oldName, string newName)
        {
            // Renaming does not update the name held in AppSettings; the manager window re-selects
            // the theme afterwards, which records the new name.
            source.Configs[oldName].Name = newName;
            populateThemes();
        }

        internal void copyCurrentThemeAs(string name)
        {
            saveAsTheme(name);
        }
        #endregion

        public string ActiveThemeName
        {
            get
            {
                return getActiveTheme();
            }
        }
    }
}
