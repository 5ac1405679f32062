/*
 * Edits the application settings through a SettingsViewModel. Some settings apply at once, so
 * closing without OK resets them; OK saves them and raises SettingsWindowChange.
 */
using System.ComponentModel;
using System.Windows;
using ImmerseLib.Model;
using ImmerseLib.ViewModel;

namespace ImmerseLib.View
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private SettingsViewModel _settingsVM;
        private bool _saved;

        public event SettingsWindowChangeEventHandler SettingsWindowChange;

        public SettingsWindow(AutoSaveModel autoSaveModel, SpellCheckSettingsViewModel spellCheckVM, SoundTheme soundTheme)
        {
            InitializeComponent();
            _settingsVM = new SettingsViewModel(autoSaveModel, spellCheckVM, VisualThemeViewModel.Instance, soundTheme);
            DataContext = _settingsVM;
            Closing += SettingsWindow_Closing;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            _settingsVM.SaveChanges();
            _saved = true;
            if (SettingsWindowChange != null)
            {
                SettingsWindowChange(this, e);
            }
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancel, Escape and the close box all end here without saving.
        /// </summary>
        private void SettingsWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!_saved)
            {
                _settingsVM.ResetChanges();
            }
        }

        private void removeWordButton_Click(object sender, RoutedEventArgs e)
        {
            if (customWordsList.SelectedItem != null)
            {
                _settingsVM.SpellCheckViewModel.removeCustomDictWord((string)customWordsList.SelectedItem);
            }
        }

        private void visualThemesButton_Click(object sender, RoutedEventArgs e)
        {
            VTMWindow vtm = new VTMWindow(VisualThemeViewModel.Instance);
            vtm.Owner = this;
            vtm.ShowDialog();
        }
    }
}
