/*
 * Modal dialog for one line of text: the box starts with editText, OK copies the box into Text and
 * returns true from ShowDialog, and Cancel returns false and leaves Text unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;

namespace ImmerseLib
{
	public partial class TextEntryWindow : Window
	{
		string text;
		public string Text { get { return text; } set { text = value; } }


		public TextEntryWindow(string title, string editText)
		{
			InitializeComponent();
			this.Title = title;

			textBox1.Text = editText;
			// The caret goes to the end so typing appends; editText must not be null.
			this.textBox1.CaretIndex = editText.Length;

			Loaded += (sender, e) =>
			{
				this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			};
		}

		private void onOKClick(object sender, RoutedEventArgs e)
		{
			this.text = textBox1.Text;
			DialogResult = true;
			Close();
		}

		private void onCancelClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			Close();
		}

	}
}
