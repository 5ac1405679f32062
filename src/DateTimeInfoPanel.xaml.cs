using ImmerseLib.Util;
using ImmerseLib.View.Info;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ImmerseLib
{
    /// <summary>
    /// A status panel corresponding to the system time and date.
    /// </summary>
    public partial class DateTimeInfoPanel : BaseInfoPanel
    {
        DispatcherTimer updateTimer = new DispatcherTimer();
        ConfigSettings _cfgSettings = new ConfigSettings();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DateTimeInfoPanel()
        {
            InitializeComponent();
            // Ticks once a second, so formats with seconds still appear to update live.
            updateTimer.Interval = new TimeSpan(0, 0, 0, 1);

            this.Loaded += new RoutedEventHandler(On_Load);
            this.Unloaded += new RoutedEventHandler(On_UnLoad);

            // Set up the context menu, and the event that updates it when opening.
            this.ContextMenu = new ContextMenu();
            // The menu is rebuilt on every opening so each sample shows the current time.
            this.ContextMenuOpening += new ContextMenuEventHandler(DateTimeInfoPanel_ContextMenuOpening);
        }

        /// <summary>
        /// Set the config string containing the settings corresponding to this object.
        /// </summary>
        public override void setConfigString(string cfgString)
        {
            try {
                // Any failure, a wrong type included, drops back to the default formats rather
                // than throwing.
                this._cfgSettings = (ConfigSettings)Utils.deserializeFromString(cfgString);

            } catch {
                // error deserialising. fallback to default settings (the object used to initialize the class)
                this._cfgSettings = new ConfigSettings();
                Logger.Log(LogLevel.Error, LogCategory.IO, "DateTimeInfo failed to deserialise");
            }
        }

        /// <summary>
        /// Get the serialised string containing the settings in this panel
        /// </summary>
        public override string getConfigString()
        {
            // Saved through Utils.serializeToString; setConfigString reads the result back with
            // the matching deserialiser.
            return Utils.serializeToString(_cfgSettings);
        }

        /// <summary>
        /// Update the status panel to reflect the time specified.
        /// </summary>
        public void SetTime(DateTime t)
        {
            // Cleared first so an empty format leaves the field blank instead of showing stale
            // text.
            dateText.Text = string.Empty;
            if(!string.IsNullOrEmpty(_cfgSettings.dateFormatString)) {
                dateText.Text = t.ToString(_cfgSettings.dateFormatString);
            }

            timeText.Text = string.Empty;
            if(!string.IsNullOrEmpty(_cfgSettings.timeFormatString)) {
                timeText.Text = t.ToString(_cfgSettings.timeFormatString);
            }

            // update the dash text
            if(string.IsNullOrEmpty(dateText.Text) || string.IsNullOrEmpty(timeText.Text)) {
                dashText.Text = "";
            }else {
                dashText.Text = " - ";
            }
        }


        #region Private util methods

        private void On_Load(object sender, EventArgs e)
        {
            // Shows the time right away instead of staying blank until the first tick.
            UpdateClock();
            // The handler is added on Load and removed on Unload, so reloading the panel never
            // adds it twice.
            updateTimer.Tick += new EventHandler(updateTimer_Tick);
            updateTimer.Start();
        }

        private void On_UnLoad(object sender, EventArgs e)
        {
            updateTimer.Tick -= new EventHandler(updateTimer_Tick);
            updateTimer.Stop();
        }

        void updateTimer_Tick(object sender, EventArgs e)
        {
            UpdateClock();
        }

        void UpdateClock()
        {
            SetTime(DateTime.Now);
        }

        void DateTimeInfoPanel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            this.ContextMenu = constructContextMenu();
        }

        /// <summary>
        /// Change the date format string to the one specified.
        /// </summary>
        void setDateFormat(string formatString)
        {
            _cfgSettings.dateFormatString = formatString;
        }

        /// <summary>
        /// Change the time format string to the one specified.
        /// </summary>
        void setTimeFormat(string formatString)
        {
            _cfgSettings.timeFormatString = formatString;
        }

        /// <summary>
        /// Helper method for creating a MenuItem showing 'dt' in the format specified by dateFormat.
        /// </summary>
        MenuItem createDateMenuItem(DateTime dt, string dateFormat)
        {
            MenuItem item = new MenuItem();
            if(string.IsNullOrEmpty(dateFormat)) {
                item.Header = "No Date";
            }else {
                item.Header = dt.ToString(dateFormat);
            }

            item.Click += delegate(object s, RoutedEventArgs ev) {
                // The handler captures this item's own format; an empty string hides the date.
                setDateFormat(dateFormat);
            };

            return item;
        }

        /// <summary>
        /// Helper method for creating a MenuItem showing 'dt' in the format specified by timeFormat. 
        /// Includes the optional comment if specified.
        /// </summary>
        MenuItem createTimeMenuItem(DateTime dt, string comment, string timeFormat)
        {
            MenuItem item = new MenuItem();
            string header = "No Time";
            if(!string.IsNullOrEmpty(timeFormat)) {
                // The comment is shown only for a real format, e.g. "14:05 (24hr)".
                header = string.IsNullOrEmpty(comment) ? 
                    dt.ToString(timeFormat) :
                    string.Format("{0} ({1})", dt.ToString(timeFormat), comment);
            }
            item.Header = header;

            item.Click += (s, ev) => { setTimeFormat(timeFormat); };

            return item;
        }

        /// <summary>
        /// Create and return a new context menu with options to effect this panel.
        /// </summary>
        ContextMenu constructContextMenu()
        {
            ContextMenu menu = new ContextMenu();

            MenuItem parentItem = new MenuItem();
            parentItem.Header = "Set Date Format";
            menu.Items.Add(parentItem);

            DateTime now = DateTime.Now;

            // The empty format is the "No Date" choice.
            parentItem.Items.Add(createDateMenuItem(now, string.Empty));
            parentItem.Items.Add(createDateMenuItem(now, "M/d/yyyy"));
            parentItem.Items.Add(createDateMenuItem(now, "MM/dd/yyyy"));
            parentItem.Items.Add(createDateMenuItem(now, "d/M/yyyy"));
            parentItem.Items.Add(createDateMenuItem(now, "dd/MM/yyyy"));
            parentItem.Items.Add(createDateMenuItem(now, "ddd, MMM d"));
            parentItem.Items.Add(createDateMenuItem(now, "ddd, MMM d, yy"));
            parentItem.Items.Add(createDateMenuItem(now, "ddd, MMM d, yyyy"));
            parentItem.Items.Add(createDateMenuItem(now, "dddd, MMM d"));
            parentItem.Items.Add(createDateMenuItem(now, "dddd, MMM d, yy"));
            parentItem.Items.Add(createDateMenuItem(now, "dddd, MMM d, yyyy"));

            MenuItem timeParent = new MenuItem();
            timeParent.Header = "Set Time Format";
            menu.Items.Add(timeParent);

            timeParent.Items.Add(createTimeMenuItem(now, string.Empty, string.Empty));
            timeParent.Items.Add(createTimeMenuItem(now, "24hr", "HH:mm:ss"));
            timeParent.Items.Add(createTimeMenuItem(now, "24hr", "HH:mm"));
            timeParent.Items.Add(createTimeMenuItem(now, "12hr", "h:mm:ss"));
            timeParent.Items.Add(createTimeMenuItem(now, "12hr", "h:mm"));
            timeParent.Items.Add(createTimeMenuItem(now, "12hr", "h:mm:ss tt"));
            timeParent.Items.Add(createTimeMenuItem(now, "12hr", "h:mm tt"));

            // Panel-wide options come last, after the date and time submenus.
            addStatusPanelOption(menu);

            return menu;
        }

        /// <summary>
        /// A class that represents some strings that describe how to format the date and time
        /// shown within this user control.
        /// </summary>
        [Serializable]
        private class ConfigSettings
        {
            /// <summary>
            /// A string corresponding to the DateTime.ToString() method that's used to generate
            /// the date that's shown.
            /// </summary>
            public string dateFormatString = "ddd, MMM d"; 

            /// <summary>
            /// A string corresponding to the DateTime.ToString() method that's used to generate
            /// the time that's shown.
            /// </summary>
            public string timeFormatString = "HH:mm:ss"; 
        }
        #endregion
    }
}
