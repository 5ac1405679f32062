/*
 * Gives each status panel item its own section in one shared statusinfo.ini file. The source is
 * static, so the first instance loads the file, or creates and saves an empty one, and every later
 * instance reuses that source. Each constructor then finds the section named by its id, or adds
 * that section and saves.
 */
using System.IO;
using Nini.Config;
using ImmerseLib.Util;

namespace ImmerseLib.Model
{
    /// <summary>
    /// ISettingsBase wrapper for a IniSettings object for a writing status item.
    /// </summary>
    public class StatusInfo : SettingsBase
    {

        #region SettingsConstants
        public const string CFG_STATUS_PANEL_LEFT = "statusPanelLeft";
        public const string CFG_STATUS_PANEL_RIGHT = "statusPanelRight";
        public const string CFG_STATUS_PANEL_REVERSED = "statusPanelReversed";
        public const string CFG_ACTIVE_STATUS_ITEMS = "activeStatusItems";
        public const string CFG_STATUS_ITEM_CLOCK = "statusItemClock";
        public const string CFG_STATUS_ITEM_WORDCOUNT = "statusItemWordcount";
        public const string CFG_STATUS_ITEM_SESSIONTARGET = "statusItemSessionTarget";
        public const string CFG_STATUS_ITEM_DOCUMENTNOTES = "statusItemDocumentNotes";
        #endregion

        //Status info configuration file
        private static string configFile = AppFolders.Instance.UserConfigDirectory
            + "\\statusinfo.ini";

        //Stores the settings source file object
        private static IniConfigSource source;

        //The settings config for this status item
        private IConfig activeConfig;

        /// <summary>
        /// Constructor.  Reads config and creates any missing configuration groups.
        /// </summary>
        /// <param name="siID">Specifies the The status item id</param>
        public StatusInfo(string siID)
        {
            //If the config source does not yet exist...
            if (source == null)
            {
                //If the config file exists
                if (File.Exists(configFile))
                {
                    source = new IniConfigSource(configFile);
                }
                else
                {
                    source = new IniConfigSource();
                    // Saving the empty source at once creates the file, so the next run takes the
                    // load branch.
                    source.Save(configFile);
                }
            }

            //Retrieve the config for this status item
            if ((activeConfig = source.Configs[siID]) == null)
            {
                //Otherwise add the new config to the config source
                activeConfig = source.AddConfig(siID);
                // Saves only when a section was added, so a new item is on disk straight away.
                this.save();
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
    }
}
