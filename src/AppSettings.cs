/*
 * Keeps the application's user settings in one "User" section of an INI file, reached through the
 * static instance. The constructor loads the per-user config file. If that file is missing, it
 * copies the install-wide file, or an empty section, to the per-user path. It then writes a
 * default for each setting that is empty and saves once if any were added. Only after that does it
 * subscribe to key changes, so later sets raise the settings-change event. The recent-file list is
 * held in memory and written back under fileHistory on each addition, and SetApp ties a final save
 * to application exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using Nini.Config;
using System.Xml.Serialization;
using ImmerseLib.Util;

namespace ImmerseLib
{
    public class AppSettings : SettingsBase
    {

        /// <summary>
        /// The leading backslash is needed because this is appended to a directory path by plain
        /// string concatenation, not Path.Combine.
        /// </summary>
        private static string configFileName = "\\config.ini";

        /// <summary>
        /// Static initialisers run in the order written: configFileName, these two paths, then the
        /// instance field whose constructor reads them. Moving instance above these would hand the
        /// constructor null paths.
        /// </summary>
        private static string userConfigFile = AppFolders.Instance.UserConfigDirectory + configFileName;
        private static string installConfigFile = AppFolders.Instance.InstallConfigDirectory + configFileName;

        public static int MinimumUpdateCheckGapSecs = 24 * 60 * 60; //seconds in a day

        /// <summary>
        /// Built during static initialisation, so the first use of AppSettings loads the config
        /// file and may write it.
        /// </summary>
        public static AppSettings instance = new AppSettings();

        private IniConfigSource source = new IniConfigSource();
        
        /// <summary>
        /// The section that every get and set on this object goes through; the constructor takes it
        /// from whichever source it loaded.
        /// </summary>
        private IConfig userConfig;

        public event AppClosingEventHandler AppClosing;

        protected void OnAppClosing(EventArgs e)
        {
            if (AppClosing != null)
                AppClosing(this, e);
        }

        public const String CFG_DOCUMENTS_FOLDER = "docsFolder",
            CFG_SHOW_WELCOME = "showWelcome",
            CFG_LINE_WIDTH = "lineWidth",
            CFG_PAGE_MARGIN = "pageMargin",
            CFG_SOUND_THEME = "soundTheme",
            CFG_SOUND_VOLUME = "soundVolume",
            CFG_VISUAL_THEME = "visualTheme",
            CFG_SPELL_CHECK = "spellCheck",
            CFG_SPELL_DICT = "spellDict",
            CFG_FILE_HISTORY = "fileHistory",
            CFG_FILE_RESUME = "fileResume",
            CFG_SESSION_TARGET = "sessionTarget",
            CFG_STARTUP_UPDATE_CHECK = "startupUpdChck",
            CFG_LAST_UPDATE_CHECK = "lastUpdChck";

        public const String DefaultVisualTheme = "Default",
            NoSoundsOption = "No Sounds",
            DefaultDictionary = "en_US";

        /// <summary>
        /// Recent files, newest first; the constructor replaces this with the stored list when one
        /// exists.
        /// </summary>
        private List<String> fileHistory = new List<string>();

        /// <summary>
        /// Initialises with defaults if the config files aren't found.
        /// </summary>
        private AppSettings()
        {
            Logger.Log(LogLevel.Info, "AppSettings initialising...");

            // A per-user file is used as it stands and is not re-saved at this point.
            if (File.Exists(userConfigFile))
            {
                Logger.Log(LogLevel.Info, "AppSettings loading: " + userConfigFile);
                source.Load(userConfigFile);
                userConfig = source.Configs["User"];
            }
            else
            {
                // With no per-user file, the install-wide file seeds it; with neither, an empty
                // User section is created. Either way the result is saved to the per-user path, so
                // the next start takes the first branch.
                if (File.Exists(installConfigFile))
                {
                    Logger.Log(LogLevel.Info, "AppSettings loading: " + installConfigFile);
                    source.Load(installConfigFile);
                    userConfig = source.Configs["User"];
                }
                else
                {
                    Logger.Log(LogLevel.Info, "AppSettings creating config.");
                    //new machine and the first time user has run the app
                    userConfig = source.AddConfig("User");
                }
                source.Save(userConfigFile);
            }

            Logger.Log(LogLevel.Info, "AppSettings File Loading done");

            // Each empty setting below gets a default and sets this flag, so the file is rewritten
            // at most once, and not at all when every key is already present.
            bool unsavedChanges = false;

            if (settingIsEmpty(CFG_STARTUP_UPDATE_CHECK))
            {
                unsavedChanges = true;
                setValue(CFG_STARTUP_UPDATE_CHECK, true);
            }

            if (settingIsEmpty(CFG_LAST_UPDATE_CHECK))
            {
                unsavedChanges = true;
                // The first stored value of the last update check is the moment the defaults were
                // written.
                setValue(CFG_LAST_UPDATE_CHECK, DateTime.Now);
            }

            if (settingIsEmpty(CFG_DOCUMENTS_FOLDER))
            {
                unsavedChanges = true;
                setValue(CFG_DOCUMENTS_FOLDER, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }

            if (settingIsEmpty(CFG_SHOW_WELCOME))
            {
                unsavedChanges = true;
                setValue(CFG_SHOW_WELCOME, true);
            }
            
            if (settingIsEmpty(CFG_LINE_WIDTH))
            {
                unsavedChanges = true;
                setValue(CFG_LINE_WIDTH, 600.0);
            }

            if (settingIsEmpty(CFG_PAGE_MARGIN))
            {
                unsavedChanges = true;
                setValue(CFG_PAGE_MARGIN, 30.0);
            }

            if (settingIsEmpty(CFG_SOUND_THEME))
            {
                unsavedChanges = true;
                setValue(CFG_SOUND_THEME, NoSoundsOption);
            }

            if (settingIsEmpty(CFG_SOUND_VOLUME))
            {
                unsavedChanges = true;
                setValue(CFG_SOUND_VOLUME, 50);
            }
            if (settingIsEmpty(CFG_VISUAL_THEME))
            {
                unsavedChanges = true;
                setValue(CFG_VISUAL_THEME, DefaultVisualTheme);
            } 

            if (settingIsEmpty(CFG_SPELL_CHECK))
            {
                unsavedChanges = true;
                setValue(CFG_SPELL_CHECK, true);
            }

            if (settingIsEmpty(CFG_SPELL_DICT))
            {
                unsavedChanges = true;
                setValue(CFG_SPELL_DICT, DefaultDictionary);
            }

            // When the history is empty the empty list is stored; otherwise the stored list
            // replaces the field, so the history survives restarts.
            if (settingIsEmpty(CFG_FILE_HISTORY))
            {
                unsavedChanges = true;
                setValue(CFG_FILE_HISTORY, fileHistory);
            }
            else
            {
                fileHistory = getStringList(CFG_FILE_HISTORY);
            }

            if (settingIsEmpty(CFG_FILE_RESUME))
            {
                unsavedChanges = true;
                setValue(CFG_FILE_RESUME, true);
            }

            if (unsavedChanges)
            {
                source.Save(userConfigFile);
            }

            // Subscribed last so that filling in defaults above raises no settings-change events.
            userConfig.KeySet += new ConfigKeyEventHandler(userConfig_KeySet);
            Logger.Log(LogLevel.Info, "AppSettings initialised.");
        }

        /// <summary>
        ///  Subscribes to the application's Exit event to raise AppClosing and save the user settings.
        /// </summary>
        /// <param name="app">the Application</param>
        public void SetApp(Application app)
        {
            app.Exit += new ExitEventHandler(App_Exit);
        }

        /// <summary>
        /// AppClosing handlers run before save(), so any value they set is written in that same
        /// save.
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            OnAppClosing(e);
            save();
        }

        /// <summary>
        /// Any key set on the User section is forwarded as a settings change.
        /// </summary>
        void userConfig_KeySet(object sender, EventArgs e)
        {
            OnSettingsChange(e);
        }

        /// <summary>
        /// These two overrides hand the base class the User section and the source it loads from
        /// and saves through.
        /// </summary>
        public override IConfig getConfig()
        {
            return userConfig;
        }

        public override IConfigSource getSource()
        {
            return source;
        }

        /// <summary>
        /// Returns the live list, not a copy; changes made through it reach the config only when
        /// addFileToHistory next writes the list.
        /// </summary>
        public List<string> getFileHistory()
        {
            return fileHistory;
        }

        /// <summary>
        /// Moves the file to the front with any duplicates removed. When more than four remain, the
        /// oldest entry is dropped before the insert.
        /// </summary>
        public void addFileToHistory(string file)
        {
            
            // Example with [a,b,c,d,e]: adding c removes it, leaving four, so nothing is dropped
            // and the result is [c,a,b,d,e]; adding f drops e and gives [f,a,b,c,d].
            if (fileHistory.Contains(file))
            {
                fileHistory.RemoveAll(s => file.Equals(s));
            }
            if (fileHistory.Count > 4)
            {
                fileHistory.RemoveAt(fileHistory.Count - 1);
            } 
            fileHistory.Insert(0, file);
            // The whole list is written back on every addition.
            setValue(CFG_FILE_HISTORY, fileHistory);
        }

        public void setVisualTheme(string theme)
        {
            setValue(CFG_VISUAL_THEME, theme);
        }

        public void setSoundTheme(string theme)
        {
            setValue(CFG_SOUND_THEME, theme);
        }

        public void setPageMargin(double margin)
        {
            setValue(CFG_PAGE_MARGIN, margin);
        }

        public void setLineWidth(double width)
        {
            setValue(CFG_LINE_WIDTH, width);
        }

        /// <summary>
        /// Reads the stored double; the constructor makes sure both this key and the line width
        /// have a value.
        /// </summary>
        public double getPageMargin()
        {
            return getDouble(CFG_PAGE_MARGIN);
        }

        public double getLineWidth()
        {
            return getDouble(CFG_LINE_WIDTH);
        }
    }
}
