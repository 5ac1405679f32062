/*
 * Lets the user pick, copy, rename, delete, save and reset visual themes, and edit the font and
 * colours of the active one. Every selection change goes through selectTheme, which activates the
 * theme in the view model, refreshes the font text box by hand and disables Delete for Default.
 * Colours are shown by XAML bindings through the VisualThemeViewModel property. The font and
 * colour dialogs come from Windows Forms, so values are converted between System.Drawing and WPF
 * types.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;
using ImmerseLib.ViewModel;

namespace ImmerseLib
{
    /// <summary>
    /// Interaction logic for VisualThemeManager.xaml
    /// </summary>
    public partial class VTMWindow : Window
    {
        private VisualThemeViewModel _vtVM;
        public VisualThemeViewModel VisualThemeViewModel
        {
            get { return _vtVM; }
        }


        //Constructor.  Attach viewmodel
        internal VTMWindow(VisualThemeViewModel vtVM)
            : base()
        {
            this.InitializeComponent();
            // The window is its own data context, so the XAML colour rectangles bind through the
            // VisualThemeViewModel property, which is set first.
            _vtVM = vtVM;
            this.DataContext = this;

            // The live collection is bound, so themes added, renamed or removed in the model
            // appear without resetting ItemsSource.
            themesListBox.ItemsSource = _vtVM.getAvailableThemes();
            // Setting the index raises OnThemeSelection, which activates that theme; an index of
            // -1, for an active name with no section, leaves nothing selected.
            themesListBox.SelectedIndex = _vtVM.getActiveIndex();

            populateFontTextBox();
        }

        //Populate the font text box.
        private void populateFontTextBox()
        {
            fontTextBox.Text = _vtVM.FontFamily.ToString();
            fontTextBox.Text += ", ";
            // Math.Round uses banker's rounding, so 12.5 shows as 12 and 12.75 as 13, giving text
            // such as "Courier New, 13pt".
            fontTextBox.Text += Math.Round(_vtVM.FontSize).ToString();
            fontTextBox.Text += "pt";
        }

        //Select Font Button pressed
        private void chooseFont(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FontDialog chooseFontDialog = new System.Windows.Forms.FontDialog())
            using (System.Drawing.FontFamily currentFamily = getDrawingFontFamily(_vtVM.FontFamily))
            using (System.Drawing.Font currentFont = new System.Drawing.Font(currentFamily, 12))
            {
                // The dialog always opens at 12 points, not at the theme's current size.
                chooseFontDialog.Font = currentFont;

                // Cancelling leaves the font and size unchanged.
                if (chooseFontDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                _vtVM.FontFamily = getMediaFontFamily(chooseFontDialog.Font.FontFamily);
                _vtVM.FontSize = chooseFontDialog.Font.Size;
            }
            this.populateFontTextBox();
        }

        //Select Color Button pressed
        private void chooseColor(object sender, RoutedEventArgs e)
        {
            _vtVM.EditorFontColor = chooseColorSetting(_vtVM.EditorFontColor);
        }

        //Select Page Color button pressed
        private void choosePageColor(object sender, RoutedEventArgs e)
        {
            _vtVM.PageColor = chooseColorSetting(_vtVM.PageColor);
        }

        //Select Background Color Button Pressed
        private void chooseBackgroundColor(object sender, RoutedEventArgs e)
        {
            _vtVM.BackgroundColor = chooseColorSetting(_vtVM.BackgroundColor);
        }

        private FontFamily getMediaFontFamily(System.Drawing.FontFamily dff)
        {
            FontFamilyConverter ffc = new FontFamilyConverter();
            // Converts by family name; if that yields null, Courier New is used instead.
            FontFamily ff = ffc.ConvertFromString(dff.Name) as FontFamily;
            if (ff == null)
            {
                ff = ffc.ConvertFromString("Courier New") as FontFamily;
            }
            return ff;
        }
        private System.Drawing.FontFamily getDrawingFontFamily(System.Windows.Media.FontFamily mff)
        {
            return new System.Drawing.FontFamily(mff.ToString());
        }

        //Select and return a new colour setting
        private Color chooseColorSetting(Color currentColor)
        {
            System.Windows.Forms.ColorDialog chooseColor = new System.Windows.Forms.ColorDialog();
            chooseColor.Color = System.Drawing.Color.FromArgb(currentColor.A, currentColor.R, currentColor.G, currentColor.B);
            // The dialog result is not checked; because Color was preset to the current colour,
            // Cancel hands back that same colour.
            chooseColor.ShowDialog();
            return Color.FromArgb(chooseColor.Color.A, chooseColor.Color.R,
                chooseColor.Color.G, chooseColor.Color.B);
        }

        //Delete selected theme.
        private void deleteTheme(object sender, RoutedEventArgs e)
        {
            // The name is read before the selection moves, because moving it activates the
            // neighbouring theme. Deleting the item at index 2 first selects index 1, while index
            // 0 stays at 0.
            string theme = (string)themesListBox.SelectedItem;

            //Move the selection to the previous theme and delete
            var index = themesListBox.SelectedIndex - 1;
            if (index < 0)
            {
                index = 0;
            }
            themesListBox.SelectedIndex = index;
            _vtVM.deleteTheme(theme);
        }

        //Copy current theme
        private void copyTheme(object sender, RoutedEventArgs e)
        {
            TextEntryWindow copyThemeWindow = new TextEntryWindow("Enter Theme Name", "");

            copyThemeWindow.Owner = this;
            copyThemeWindow.ShowDialog();
            // An empty name means nothing was entered, so no copy is made.
            if (!String.IsNullOrEmpty(copyThemeWindow.Text))
            {
                _vtVM.copyCurrentThemeAs(copyThemeWindow.Text);
                // The copy's name is already in the list because saveAsTheme rebuilt it; selecting
                // it and calling selectTheme makes the copy active.
                themesListBox.SelectedItem = copyThemeWindow.Text;
                this.selectTheme((string)themesListBox.SelectedItem);
            }
        }

        //Rename the currently selected theme
        private void renameTheme(object sender, RoutedEventArgs e)
        {
            TextEntryWindow renameThemeWindow = new TextEntryWindow("Enter New Name",
                (string)themesListBox.SelectedItem);

            renameThemeWindow.Owner =this;
            renameThemeWindow.ShowDialog();
            if (!String.IsNullOrEmpty(renameThemeWindow.Text))
            {
                // The old name is read from the selection before the selection is changed to the
                // new name.
                _vtVM.renameTheme((string)themesListBox.SelectedItem, renameThemeWindow.Text);
                themesListBox.SelectedItem = renameThemeWindow.Text;
                this.selectTheme((string)themesListBox.SelectedItem);
            }
        }

        //Add current theme state to the selected theme.
        private void saveTheme(object sender, RoutedEventArgs e)
        {
            _vtVM.saveTheme();
        }

        //Reset the current theme
        private void resetTheme(object sender, RoutedEventArgs e)
        {
            _vtVM.resetTheme();
            this.populateFontTextBox();
        }

        //Switch theme on selection change
        private void OnThemeSelection(object sender, SelectionChangedEventArgs e)
        {
            // The guard skips null selections, such as the one raised while the bound list is
            // cleared and refilled.
            if (!string.IsNullOrEmpty((string)themesListBox.SelectedItem))
            {
                this.selectTheme((string)themesListBox.SelectedItem);
            }
        }

        //Select a named visual theme;
        private void selectTheme(string themeName)
        {
            _vtVM.setActiveTheme(themeName);
            this.populateFontTextBox();

            // Default is the fallback theme, so its Delete button is disabled.
            if (themeName.Equals(VisualTheme.DefaultOption))
            {
                deleteButton.IsEnabled = false;
            }
            else
            {
                deleteButton.IsEnabled = true;
            }
        }
    }
}
