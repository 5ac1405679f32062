/*
 * Stand-in for AvalonEdit's document model (ICSharpCode.AvalonEdit.Document): the text, its
 * lines, offsets and locations, change notices with their offsets and texts, anchors that follow
 * edits, and text segments. Only the members the library and its example call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ICSharpCode.AvalonEdit.Document
{
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
    }

    public struct TextLocation
    {
        public TextLocation(int line, int column)
            : this()
        {
            Line = line;
            Column = column;
        }

        public int Line { get; private set; }
        public int Column { get; private set; }
    }

    /// <summary>
    /// One line of the document, without its line break.
    /// </summary>
    public sealed class DocumentLine : ISegment
    {
        internal DocumentLine(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; private set; }
        public int Length { get; private set; }
        public int EndOffset { get { return Offset + Length; } }
    }

    public class DocumentChangeEventArgs : EventArgs
    {
        public DocumentChangeEventArgs(int offset, string removedText, string insertedText)
        {
            Offset = offset;
            RemovedText = removedText;
            InsertedText = insertedText;
        }

        public int Offset { get; private set; }
        public string RemovedText { get; private set; }
        public string InsertedText { get; private set; }
        public int RemovalLength { get { return RemovedText.Length; } }
        public int InsertionLength { get { return InsertedText.Length; } }
    }

    /// <summary>
    /// A position that follows edits. Text inserted at the anchor goes before it, unless the anchor
    /// keeps its place (as a segment end does). Removing the text on both sides of it deletes it.
    /// </summary>
    public sealed class TextAnchor
    {
        internal bool staysBeforeInsertion;

        internal TextAnchor(TextDocument document, int offset)
        {
            Document = document;
            Offset = offset;
        }

        public event EventHandler Deleted;

        public TextDocument Document { get; private set; }
        public int Offset { get; private set; }
        public int Line { get { return Document.GetLocation(Offset).Line; } }

        internal void update(int offset, int removalLength, int insertionLength)
        {
            int end = offset + removalLength;
            if (Offset < offset)
            {
                return;
            }
            if (Offset > end)
            {
                Offset += insertionLength - removalLength;
            }
            else if (Offset > offset && Offset < end)
            {
                Offset = offset;
                if (Deleted != null)
                {
                    Deleted(this, EventArgs.Empty);
                }
            }
            else
            {
                Offset = (Offset == offset && staysBeforeInsertion) ? offset : offset + insertionLength;
            }
        }
    }

    public class UndoStack
    {
        /// <summary>
        /// The stand-in keeps no undo history here: the edit box has its own, which the editor clears
        /// when it is given a document.
        /// </summary>
        public void ClearAll()
        {
        }
    }

    public class TextDocument
    {
        string text;
        List<int> lineStarts;
        readonly List<WeakReference> anchors = new List<WeakReference>();

        public TextDocument()
            : this(string.Empty)
        {
        }

        public TextDocument(string initialText)
        {
            // A null text gives an empty document in this stub, unlike AvalonEdit, whose
            // constructor throws ArgumentNullException.
            text = initialText ?? string.Empty;
            UndoStack = new UndoStack();
        }

        public event EventHandler<DocumentChangeEventArgs> Changed;
        public event EventHandler LineCountChanged;

        public UndoStack UndoStack { get; private set; }

        public string Text
        {
            get { return text; }
            // Setting null clears the text in this stub, whereas AvalonEdit throws
            // ArgumentNullException.
            set { Replace(0, text.Length, value ?? string.Empty); }
        }

        public int TextLength { get { return text.Length; } }

        internal int LineCount { get { return getLineStarts().Count; } }

        public char GetCharAt(int offset)
        {
            return text[offset];
        }

        public string GetText(int offset, int length)
        {
            return text.Substring(offset, length);
        }

        public string GetText(ISegment segment)
        {
            return GetText(segment.Offset, segment.Length);
        }

        public void Insert(int offset, string insertedText)
        {
            Replace(offset, 0, insertedText);
        }

        public void Replace(ISegment segment, string replacement)
        {
            Replace(segment.Offset, segment.Length, replacement);
        }

        /// <summary>
        /// Anchors are moved before Changed is raised, so its handlers see them at their new places.
        /// </summary>
        public void Replace(int offset, int length, string replacement)
        {
            string removed = text.Substring(offset, length);
            int oldLineCount = LineCount;
            text = text.Remove(offset, length).Insert(offset, replacement);
            lineStarts = null;

            anchors.RemoveAll(r => !r.IsAlive);
            foreach (WeakReference r in anchors.ToArray())
            {
                TextAnchor anchor = r.Target as TextAnchor;
                if (anchor != null)
                {
                    anchor.update(offset, length, replacement.Length);
                }
            }

            if (Changed != null)
            {
                Changed(this, new DocumentChangeEventArgs(offset, removed, replacement));
            }
            if (LineCount != oldLineCount && LineCountChanged != null)
            {
                LineCountChanged(this, EventArgs.Empty);
            }
        }

        public TextAnchor CreateAnchor(int offset)
        {
            TextAnchor anchor = new TextAnchor(this, offset);
            anchors.Add(new WeakReference(anchor));
            return anchor;
        }

        public DocumentLine GetLineByNumber(int number)
        {
            List<int> starts = getLineStarts();
            int start = starts[number - 1];
            int end = number < starts.Count ? starts[number] : text.Length;
            // The line break ("\r\n", "\n" or "\r") is not part of the line.
            if (number < starts.Count)
            {
                end--;
                if (end > start && text[end] == '\n' && text[end - 1] == '\r')
                {
                    end--;
                }
            }
            return new DocumentLine(start, end - start);
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            return GetLineByNumber(GetLocation(offset).Line);
        }

        public int GetOffset(int line, int column)
        {
            return GetLineByNumber(line).Offset + column - 1;
        }

        public TextLocation GetLocation(int offset)
        {
            List<int> starts = getLineStarts();
            int index = starts.BinarySearch(offset);
            if (index < 0)
            {
                index = ~index - 1;
            }
            return new TextLocation(index + 1, offset - starts[index] + 1);
        }

        List<int> getLineStarts()
        {
            if (lineStarts == null)
            {
                lineStarts = new List<int> { 0 };
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] == '\n' || (text[i] == '\r' && (i + 1 == text.Length || text[i + 1] != '\n')))
                    {
                        lineStarts.Add(i + 1);
                    }
                }
            }
            return lineStarts;
        }
    }

    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }
        public int Length { get; set; }

        public int EndOffset
        {
            get { return StartOffset + Length; }
            set { Length = value - StartOffset; }
        }

        int ISegment.Offset { get { return StartOffset; } }
    }

    public class TextSegmentCollection<T> : Collection<T> where T : TextSegment
    {
    }
}
