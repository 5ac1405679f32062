/*
 * Stand-in for AvalonEdit's editing area (ICSharpCode.AvalonEdit.Editing): the text area of a
 * TextEditor, with its caret and selection taken from the editor's edit box, and the caret
 * navigation command bindings that the library replaces.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        readonly TextEditor editor;

        internal TextArea(TextEditor editor)
        {
            this.editor = editor;
            TextView = new TextView(this);
            Caret = new Caret(this);
            DefaultInputHandler = new TextAreaDefaultInputHandler();
        }

        internal TextBox Box { get { return editor.Box; } }

        public TextDocument Document { get { return editor.Document; } }
        public TextView TextView { get; private set; }
        public Caret Caret { get; private set; }
        public TextAreaDefaultInputHandler DefaultInputHandler { get; private set; }

        public Selection Selection
        {
            // The start always comes back as the lower offset because the edit box keeps no
            // direction. StartSelectionOrSetEndpoint on a selection made backward therefore keeps
            // its lower end fixed, whereas AvalonEdit's selection keeps the end it was started
            // from.
            get { return new Selection(Box.SelectionStart, Box.SelectionStart + Box.SelectionLength); }
            set { Box.Select(Math.Min(value.StartOffset, value.EndOffset), Math.Abs(value.EndOffset - value.StartOffset)); }
        }
    }

    public class Selection
    {
        internal Selection(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        internal int StartOffset { get; private set; }
        internal int EndOffset { get; private set; }

        /// <summary>
        /// An empty selection starts anew from startOffset; otherwise its start stays and only its
        /// end moves.
        /// </summary>
        public Selection StartSelectionOrSetEndpoint(int startOffset, int endOffset)
        {
            return new Selection(StartOffset == EndOffset ? startOffset : StartOffset, endOffset);
        }
    }

    public class Caret
    {
        readonly TextArea textArea;

        internal Caret(TextArea textArea)
        {
            this.textArea = textArea;
        }

        public double DesiredXPos { get; set; }

        public int Offset
        {
            get { return textArea.Box.CaretIndex; }
            set { textArea.Box.CaretIndex = value; }
        }

        public int Line { get { return textArea.Document.GetLocation(Offset).Line; } }

        public TextViewPosition Position
        {
            get
            {
                TextLocation location = textArea.Document.GetLocation(Offset);
                return new TextViewPosition(location, location.Column);
            }
            set { Offset = textArea.Document.GetOffset(value.Line, value.Column); }
        }

        public void BringCaretToView()
        {
            int line = textArea.Box.GetLineIndexFromCharacterIndex(Offset);
            if (line >= 0)
            {
                textArea.Box.ScrollToLine(line);
            }
        }
    }

    public class TextAreaDefaultInputHandler
    {
        internal TextAreaDefaultInputHandler()
        {
            CaretNavigation = new TextAreaInputHandler();
        }

        public TextAreaInputHandler CaretNavigation { get; private set; }
    }

    /// <summary>
    /// Holds one binding for each caret command that the library replaces; the edit box moves its
    /// caret itself.
    /// </summary>
    public class TextAreaInputHandler
    {
        internal TextAreaInputHandler()
        {
            CommandBindings = new List<CommandBinding>
            {
                new CommandBinding(EditingCommands.MoveToLineEnd),
                new CommandBinding(EditingCommands.SelectToLineEnd),
                new CommandBinding(EditingCommands.MoveToLineStart),
                new CommandBinding(EditingCommands.SelectToLineStart),
            };
        }

        public ICollection<CommandBinding> CommandBindings { get; private set; }
    }
}
