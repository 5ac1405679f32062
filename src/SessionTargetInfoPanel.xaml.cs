/*
 * Status panel for a session word-count target that binds to itself, so markup reaches the view
 * models through its properties. When the view model reports AchievedTarget as true, or the panel
 * is left-clicked, it flashes its border background to white and back. It restores the original
 * brush when the animation completes. The right-click menu is rebuilt each time it opens, so its
 * labels and check mark follow the current view-model state. Saved configuration text is passed
 * straight through to the view model.
 */
using ImmerseLib.View.Info;
using ImmerseLib.ViewModel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ImmerseLib
{
    public partial class SessionTargetInfoPanel : BaseInfoPanel
    {
        private SessionTargetViewModel _stVM;
        private VisualThemeViewModel _vtVM;

        private Storyboard targetReachedStoryboard;

        private Brush restoreBrush;

        public SessionTargetViewModel SessionTarget
        {
            get { return _stVM; }
        }

        public VisualThemeViewModel VisualTheme
        {
            get { return _vtVM; }
        }

        public SessionTargetInfoPanel(SessionTargetViewModel stVM, VisualThemeViewModel vtVM)
        {
            InitializeComponent();
            _stVM = stVM;
            _vtVM = vtVM;
            // Bindings resolve against the panel itself, so they go through SessionTarget and
            // VisualTheme.
            DataContext = this;

            // A placeholder; the menu actually shown is rebuilt by constructContextMenu each time
            // it opens.
            ContextMenu = new ContextMenu();

            ContextMenuOpening += new ContextMenuEventHandler(SessionTargetInfoPanel_ContextMenuOpening);

            _stVM.PropertyChanged += new PropertyChangedEventHandler(_stVM_PropertyChanged);
        }

        void _stVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to true starts the flash; a change back to false is ignored.
            if (e.PropertyName.Equals("AchievedTarget") && _stVM.AchievedTarget)
            {
                hitTarget();
            }
        }

        private void SessionTargetInfoPanel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            hitTarget();
        }

        public override void setConfigString(string configString)
        {
            _stVM.setConfigString(configString);
        }

        public override string getConfigString()
        {
            return _stVM.getConfigString();
        }

        private void hitTarget()
        {
            // A non-null storyboard means a flash is running, so further triggers are ignored
            // until Completed clears it.
            if (targetReachedStoryboard == null)
            {
                SolidColorBrush targetBrush = new SolidColorBrush(Colors.Transparent);

                // Named so the animation can find it when Begin(this) resolves names in this
                // panel's scope; Completed unregisters it so the next flash can register the same
                // name again.
                RegisterName("targetBrush", targetBrush);

                // The original background is kept so it can be put back after the flash.
                restoreBrush = border.Background;
                border.Background = targetBrush;

                ColorAnimation ca = new ColorAnimation();
                ca.To = Colors.White;
                ca.Duration = TimeSpan.FromMilliseconds(500);
                ca.AutoReverse = true;
                // Each repeat runs 500 ms to white and 500 ms back, so three repeats last about
                // three seconds; FillBehavior.Stop drops the animated colour at the end.
                ca.RepeatBehavior = new RepeatBehavior(3);
                ca.FillBehavior = FillBehavior.Stop;

                Storyboard.SetTargetName(ca, "targetBrush");
                Storyboard.SetTargetProperty(ca, new PropertyPath(SolidColorBrush.ColorProperty));

                targetReachedStoryboard = new Storyboard();
                targetReachedStoryboard.Children.Add(ca);
                targetReachedStoryboard.FillBehavior = FillBehavior.Stop;
                targetReachedStoryboard.Completed += new EventHandler(targetReachedStoryboard_Completed);

                targetReachedStoryboard.Begin(this);
            }
        }

        void targetReachedStoryboard_Completed(object sender, EventArgs e)
        {
            UnregisterName("targetBrush");
            border.Background = restoreBrush;
            targetReachedStoryboard = null;
        }

        private void SessionTargetInfoPanel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu = constructContextMenu();
        }

        private ContextMenu constructContextMenu()
        {
            ContextMenu cm = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Header = "Set Session Target";

            mi.Click += (s, ev) =>
            {
                // The dialog opens prefilled with the current target.
                TextEntryWindow tew = new TextEntryWindow("Target Word Count", _stVM.TargetWordCount.ToString());
                tew.Owner = Window.GetWindow(this);

                bool? result = tew.ShowDialog();
                int target;
                // Cancelling, closing, or text that is not an integer leaves the target unchanged;
                // any integer, including zero or a negative one, is accepted.
                if (result.HasValue && result.Value && int.TryParse(tew.Text, out target))
                {
                    _stVM.TargetWordCount = target;
                }
            };

            cm.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "Reset Progress";
            mi.Click += (s, ev) =>
            {
                _stVM.ResetProgress();
            };
            cm.Items.Add(mi);

            mi = new MenuItem();
            // The header names the display mode that a click would switch to.
            mi.Header = _stVM.ShowProgressAsPercentage ? "Show as Ratio" : "Show as Percentage";
            mi.Click += (s, ev) =>
            {
                _stVM.ShowProgressAsPercentage = !_stVM.ShowProgressAsPercentage;
            };
            cm.Items.Add(mi);

            mi = new MenuItem();
            // The check mark shows the current state when the menu is built; clicking flips it.
            mi.IsChecked = _stVM.TrackForwardOnly;
            mi.Header = "Track Additions Only";
            mi.Click += (s, ev) =>
            {
                _stVM.TrackForwardOnly = !_stVM.TrackForwardOnly;
            };
            cm.Items.Add(mi);

            addStatusPanelOption(cm);

            return cm;
        }
    }
}
