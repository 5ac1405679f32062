using System;
using Nini.Config;
using ImmerseLib.Util;

namespace ImmerseLib.Model.Settings
{
    /// <summary>
    /// Provides access to a configuration containing the autosave settings, or rather offers
    /// Constants that list the necessary ids to acquire them.
    /// </summary>
    public sealed class AutoSaveSettings : SettingsBase
    {
        /// <summary>
        /// Use this on a <see cref="System.Boolean"/> to see if AutoSaving has been activated
        /// </summary>
        public const string CFG_AUTO_SAVE_ACTIVE = "autoSaveActive";

        /// <summary>
        /// Use this on a <see cref="System.String"/> to find out the autosave type
        /// </summary>
        public const string CFG_AUTO_SAVE_UNIT_TYPE = "autoSaveUnitType";

        /// <summary>
        /// Use this on a <see cref="System.Int32"/> to find out the units
        /// </summary>
        public const string CFG_AUTO_SAVE_UNITS = "autoSaveUnits";

        /// <summary>
        /// Contains the id of the autosave directory information
        /// </summary>
        public const string CFG_BACKUP_DIR = "backupDir";

        /// <summary>
        /// A string indicating no backup dir is specified by the user
        /// </summary>
        public const string NO_BACKUP_DIR = "";

        

        private IConfig _autoSaveConfig;

        private static readonly AutoSaveSettings instance;

        /// <summary>
        /// Gets the instance of the autosavesettings
        /// </summary>
        public static AutoSaveSettings Instance
        {
            get { return instance; }
        }

        static AutoSaveSettings()
        {
            instance = new AutoSaveSettings();
        }

        private AutoSaveSettings()
        {
            IConfig config;
             // Reuses the "AutoSave" section if the shared source already has it, otherwise
             // creates it.
             if ((config = getSource().Configs["AutoSave"]) == null)
                _autoSaveConfig = getSource().AddConfig("AutoSave");
             else
                 _autoSaveConfig = config;

            // Set only when some default had to be filled in, so an unchanged file is not
            // rewritten at start-up.
            bool resave = false;

            if (settingIsEmpty(CFG_AUTO_SAVE_ACTIVE))
            {
                resave = true;
                setValue(CFG_AUTO_SAVE_ACTIVE, false);
            }

            if (settingIsEmpty(CFG_AUTO_SAVE_UNIT_TYPE))
            {
                resave = true;
                setValue(CFG_AUTO_SAVE_UNIT_TYPE, SaveProtocol.Minutes.ToString());
            }

            if (settingIsEmpty(CFG_AUTO_SAVE_UNITS))
            {
                resave = true;
                // Default: autosave every 10 units, with Minutes as the unit type set above.
                setValue(CFG_AUTO_SAVE_UNITS, 10);
            }

            if (settingIsEmpty(CFG_BACKUP_DIR))
            {
                resave = true;
                setValue(CFG_BACKUP_DIR, NO_BACKUP_DIR);
            }

            // Subscribes to the shared AppSettings so autosave values are saved on app close, also
            // when nothing was filled in.
            AppSettings.instance.AppClosing += new AppClosingEventHandler(instance_AppClosing);

            if (resave)
            {
                save();
            }
        }

        void instance_AppClosing(object sender, EventArgs e)
        {
            save();
        }

        public override IConfig getConfig()
        {
            return _autoSaveConfig;
        }

        public override IConfigSource getSource()
        {
            // Shares the AppSettings source, so this section is stored with the other settings.
            return AppSettings.instance.getSource();
        }



    }
}
