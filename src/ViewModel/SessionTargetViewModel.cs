/*
 * Shapes the counts of the shared SessionTargetModel instance for the session target panel, so the
 * target and the counts are shared with every other user of that instance. The two display choices
 * live in a small serializable object that the panel saves and restores as a string. Every model
 * change, and every change of counting choice, re-announces the count and the progress and
 * recomputes AchievedTarget, which raises a change only when its value flips.
 */
using System;
using System.ComponentModel;
using ImmerseLib.Model;
using ImmerseLib.Util;

namespace ImmerseLib.ViewModel
{
    /// <summary>
    /// The session target panel's view of SessionTargetModel: the words written this session, all
    /// or additions only, against the target, as a ratio or a percentage. AchievedTarget turns true
    /// when the words written reach a target above zero.
    /// </summary>
    public class SessionTargetViewModel : ViewModelBase
    {
        /// <summary>
        /// The panel's two display choices, kept in its config string.
        /// </summary>
        [Serializable]
        private class ConfigSettings
        {
            /// <summary>
            /// By default the panel shows the plain count and counts all words.
            /// </summary>
            public bool showProgressAsPercentage = false;
            public bool trackForwardOnly = false;
        }

        private SessionTargetModel _model = SessionTargetModel.Instance;
        private ConfigSettings _cfgSettings = new ConfigSettings();
        private bool _achievedTarget;

        public SessionTargetViewModel()
        {
            _model.PropertyChanged += model_PropertyChanged;
            // The starting state is set without a notification, so a new panel begins with the
            // right value.
            _achievedTarget = hasReachedTarget();
        }

        public int TargetWordCount
        {
            get { return _model.TargetWordCount; }
            set { _model.TargetWordCount = value; }
        }

        public bool ShowProgressAsPercentage
        {
            get { return _cfgSettings.showProgressAsPercentage; }
            set
            {
                _cfgSettings.showProgressAsPercentage = value;
                OnNotifyPropertyChanged("ShowProgressAsPercentage");
                // Progress is announced too, because its text depends on this choice.
                OnNotifyPropertyChanged("Progress");
            }
        }

        public bool TrackForwardOnly
        {
            get { return _cfgSettings.trackForwardOnly; }
            set
            {
                _cfgSettings.trackForwardOnly = value;
                OnNotifyPropertyChanged("TrackForwardOnly");
                updateProgress();
            }
        }

        public int WordsWritten
        {
            // The value of TrackForwardOnly decides which of the model's two counters is read.
            get { return TrackForwardOnly ? _model.ForwardOnlyWordCount : _model.CurrWordCount; }
        }

        /// <summary>
        /// The words written, e.g. "250", or their share of the target, e.g. "25%".
        /// </summary>
        public string Progress
        {
            get
            {
                if (!ShowProgressAsPercentage)
                {
                    return WordsWritten.ToString();
                }
                // The count is multiplied as a long before dividing, so large counts cannot
                // overflow, and the result is truncated; 333 of 1000 gives 33, 1500 of 1000 gives
                // 150, and a target of 0 gives 0.
                int percentage = TargetWordCount > 0 ? (int)(WordsWritten * 100L / TargetWordCount) : 0;
                return percentage + "%";
            }
        }

        public bool AchievedTarget
        {
            get { return _achievedTarget; }
            private set
            {
                if (value != _achievedTarget)
                {
                    _achievedTarget = value;
                    OnNotifyPropertyChanged("AchievedTarget");
                }
            }
        }

        public void ResetProgress()
        {
            _model.CurrWordCount = 0;
            // Both counters are set to zero, whichever one is being shown.
            _model.ForwardOnlyWordCount = 0;
        }

        public string getConfigString()
        {
            return Utils.serializeToString(_cfgSettings);
        }

        public void setConfigString(string configString)
        {
            try
            {
                // Any failure, including a wrong type in the cast, falls back to the defaults and
                // logs an error; in either case every display value is then announced again.
                _cfgSettings = (ConfigSettings)Utils.deserializeFromString(configString);
            }
            catch
            {
                _cfgSettings = new ConfigSettings();
                Logger.Log(LogLevel.Error, LogCategory.IO, "SessionTarget failed to deserialise");
            }
            OnNotifyPropertyChanged("ShowProgressAsPercentage");
            OnNotifyPropertyChanged("TrackForwardOnly");
            updateProgress();
        }

        private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("TargetWordCount"))
            {
                OnNotifyPropertyChanged("TargetWordCount");
            }
            // Any model property change refreshes the progress, not only a change to a count.
            updateProgress();
        }

        private void updateProgress()
        {
            OnNotifyPropertyChanged("WordsWritten");
            OnNotifyPropertyChanged("Progress");
            AchievedTarget = hasReachedTarget();
        }

        private bool hasReachedTarget()
        {
            // A target of zero or less never counts as reached, even when no words have been
            // written.
            return TargetWordCount > 0 && WordsWritten >= TargetWordCount;
        }
    }
}
