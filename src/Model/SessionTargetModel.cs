/*
 * Keeps one shared session word-count record that tracks writing against a target and persists
 * across runs through the application settings. The static constructor builds the single instance.
 * That constructor restores the counts from the "sessionTarget" setting, subscribes to
 * DocumentModel events, resets the baseline to the current document word count, and registers a
 * save for when the application closes. Each content edit adds the change since the baseline to
 * the current count, adds only growth to the forward-only count, and then moves the baseline. A
 * DocumentChange event only resets the baseline, so the jump in word count it brings is not
 * counted.
 */
using System;
using System.Runtime.Serialization;
using ImmerseLib.Util;

namespace ImmerseLib.Model
{
    public sealed class SessionTargetModel : BaseModel
    {
        /// <summary>
        /// Holds every persisted count; it is serialized to a string and stored under the
        /// "sessionTarget" setting.
        /// </summary>
        [Serializable]
        private class ConfigSettings
        {
            public int CurrWordCount;
            public int TargetWordCount;
            public int BaseWordCount;

            /// <summary>
            /// Optional, so data saved without this field still deserializes, leaving it at the 0
            /// set by the OnDeserializing hook.
            /// </summary>
            [OptionalField(VersionAdded = 2)]
            public int ForwardOnlyWordCount;

            public ConfigSettings()
            {
                setDefaults();
            }

            [OnDeserializing]
            private void setDefaults(StreamingContext sc)
            {
                setDefaults();
            }

            private void setDefaults()
            {
                ForwardOnlyWordCount = 0;
            }
        }

        #region Fields

        private static readonly SessionTargetModel instance;

        private ConfigSettings _cfgSettings;

       
        #endregion
        #region Initial Set up
        static SessionTargetModel()
        {
            instance = new SessionTargetModel();
        }

        public static SessionTargetModel Instance { get { return instance; } }

        private SessionTargetModel()
        {
            updateFromConfig();
            DocumentModel.Instance.DocumentChange += Instance_DocumentChange;
            DocumentModel.Instance.DocumentContentChange
                += Instance_DocumentContentChange;
            // Overwrites the restored baseline with the loaded document's count, so words already
            // present at startup are not counted as session progress.
            BaseWordCount = DocumentModel.Instance.WordCount;
            AppSettings.instance.AppClosing += instance_AppClosing;
        }

        private void Instance_DocumentContentChange(
            object sender, 
            ICSharpCode.AvalonEdit.Document.DocumentChangeEventArgs e)
        {
            int newWordCount = DocumentModel.Instance.WordCount;
            // Example: with a baseline of 100, a new count of 97 gives -3, so CurrWordCount drops
            // by 3 and ForwardOnlyWordCount is unchanged; a new count of 105 adds 5 to both.
            int wordCountDeltaFromLast = newWordCount - BaseWordCount;

            if (wordCountDeltaFromLast > 0)
            {
                ForwardOnlyWordCount += wordCountDeltaFromLast;
            }

            CurrWordCount += wordCountDeltaFromLast;
            // Moving the baseline ensures each edit's change is counted once.
            BaseWordCount = newWordCount;
        }

        private void instance_AppClosing(object sender, EventArgs e)
        {
            saveToConfig();
        }

        private void updateFromConfig()
        {
            if (AppSettings.instance.hasValue("sessionTarget"))
            {
                try
                {
                    _cfgSettings = (ConfigSettings)Utils.deserializeFromString(
                        AppSettings.instance.getString("sessionTarget"));
                }
                catch (Exception ex)
                {
                    // A corrupt stored value is logged and replaced by default settings, so the
                    // stored counts are lost rather than stopping construction.
                    Logger.Log(LogLevel.Error, "Deserialize failed for "
                        + "SessionTargetModel: " + ex);

                    // Reinitialize the configSettings
                    _cfgSettings = new ConfigSettings();
                }

            }
            else
            {
                _cfgSettings = new ConfigSettings();
            }
        }

        private void saveToConfig()
        {
            // Counts are written to settings only here, on the application closing event.
            AppSettings.instance.setValue("sessionTarget",
                Utils.serializeToString(_cfgSettings)); 
        }
        #endregion

        #region Event Handling

        private void Instance_DocumentChange(object sender, EventArgs e)
        {
            BaseWordCount = DocumentModel.Instance.WordCount;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Document word count at the last processed change; like the other count properties, it
        /// reads and writes _cfgSettings and raises a property change notification.
        /// </summary>
        public int BaseWordCount
        {
            get { return _cfgSettings.BaseWordCount; }
            set
            {
                _cfgSettings.BaseWordCount = value;
                OnNotifyPropertyChanged("BaseWordCount");
            }
        }

        public int CurrWordCount
        {
            get { return _cfgSettings.CurrWordCount; }
            set
            {
                _cfgSettings.CurrWordCount = value;
                OnNotifyPropertyChanged("CurrWordCount");
            }
        }

        public int ForwardOnlyWordCount
        {
            get { return _cfgSettings.ForwardOnlyWordCount; }
            set
            {
                _cfgSettings.ForwardOnlyWordCount = value;
                OnNotifyPropertyChanged("ForwardOnlyWordCount");
            }
        }

        public int TargetWordCount
        {
            get { return _cfgSettings.TargetWordCount; }
            set
            {
                _cfgSettings.TargetWordCount = value;
                OnNotifyPropertyChanged("TargetWordCount");
            }
        }

        /// <summary>
        /// Not part of ConfigSettings, so it is not saved with the counts.
        /// </summary>
        public string ActiveFile { get; set; }
        #endregion
    }
}
