/*
 * Stand-in for AvalonEdit's TextEditor control (ICSharpCode.AvalonEdit). It shows and edits its
 * TextDocument through a plain TextBox kept in step both ways: typing reaches the document as one
 * Replace with the right offsets, and changes made to the document by code reach the box. The
 * context menu that opens is the editor's own, and a document set on the editor starts with an
 * empty undo history.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public struct TextViewPosition
    {
        public TextViewPosition(TextLocation location, int visualColumn)
            : this()
        {
            Line = location.Line;
            Column = location.Column;
            VisualColumn = visualColumn;
        }

        public int Line { get; private set; }
        public int Column { get; private set; }
        public int VisualColumn { get; private set; }
        public bool IsAtEndOfLine { get; set; }
    }

    public class TextEditorOptions
    {
        public bool InheritWordWrapIndentation { get; set; }
    }

    public class TextEditor : ContentControl
    {
        readonly TextBox box = new TextBox
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            BorderThickness = new Thickness(0),
            IsInactiveSelectionHighlightEnabled = true,
        };
        TextDocument document;
        bool updating;

        public TextEditor()
        {
            Options = new TextEditorOptions();
            TextArea = new TextArea(this);
            box.SetBinding(ContextMenuProperty, new Binding("ContextMenu") { Source = this });
            box.SetBinding(BackgroundProperty, new Binding("Background") { Source = this });
            box.SetBinding(ForegroundProperty, new Binding("Foreground") { Source = this });
            box.TextChanged += box_TextChanged;
            Content = box;
            Document = new TextDocument();
        }

        public event EventHandler DocumentChanged;
        public event EventHandler TextChanged;

        internal TextBox Box { get { return box; } }

        public TextArea TextArea { get; private set; }
        public TextEditorOptions Options { get; private set; }

        public TextDocument Document
        {
            get { return document; }
            set
            {
                if (document != null)
                {
                    document.Changed -= document_Changed;
                }
                document = value;
                document.Changed += document_Changed;
                showDocument();
                // Turning undo off clears the box's undo history.
                box.IsUndoEnabled = false;
                box.IsUndoEnabled = true;
                if (DocumentChanged != null)
                {
                    DocumentChanged(this, EventArgs.Empty);
                }
                TextArea.TextView.Redraw();
            }
        }

        public string Text
        {
            get { return document.Text; }
        }

        public int CaretOffset
        {
            get { return box.CaretIndex; }
            set { box.CaretIndex = value; }
        }

        public int SelectionStart { get { return box.SelectionStart; } }
        public int SelectionLength { get { return box.SelectionLength; } }

        public void Select(int start, int length)
        {
            box.Select(start, length);
        }

        /// <summary>
        /// The document position under a point given relative to this editor, or null off the text.
        /// </summary>
        public TextViewPosition? GetPositionFromPoint(Point point)
        {
            int offset = box.GetCharacterIndexFromPoint(TranslatePoint(point, box), true);
            if (offset < 0)
            {
                return null;
            }
            TextLocation location = document.GetLocation(offset);
            return new TextViewPosition(location, location.Column);
        }

        /// <summary>
        /// Focus given to the editor goes on to its edit box.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
            {
                box.Focus();
            }
        }

        void showDocument()
        {
            updating = true;
            int caret = box.CaretIndex;
            box.Text = document.Text;
            box.CaretIndex = Math.Min(caret, document.TextLength);
            updating = false;
        }

        /// <summary>
        /// Hands each of the box's edits to the document as one replacement, at the offset where
        /// it was made.
        /// </summary>
        void box_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (updating)
            {
                return;
            }
            updating = true;
            foreach (TextChange change in e.Changes)
            {
                document.Replace(change.Offset, change.RemovedLength, box.Text.Substring(change.Offset, change.AddedLength));
            }
            updating = false;
        }

        void document_Changed(object sender, DocumentChangeEventArgs e)
        {
            if (!updating)
            {
                showDocument();
            }
            if (TextChanged != null)
            {
                TextChanged(this, EventArgs.Empty);
            }
            TextArea.TextView.Redraw();
        }
    }
}
