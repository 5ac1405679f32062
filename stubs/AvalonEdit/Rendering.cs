/*
 * Stand-in for AvalonEdit's renderer (ICSharpCode.AvalonEdit.Rendering). Drawing is not rebuilt:
 * these classes hold what they are given. The text view keeps one visual line per document line
 * and tells its listeners after each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public enum KnownLayer
    {
        Selection,
    }

    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }
        void Draw(TextView textView, DrawingContext drawingContext);
    }

    public interface ITextRunConstructionContext
    {
        TextDocument Document { get; }
        VisualLine VisualLine { get; }
    }

    public class TextView
    {
        readonly TextArea textArea;

        internal TextView(TextArea textArea)
        {
            this.textArea = textArea;
            LineTransformers = new List<DocumentColorizingTransformer>();
            BackgroundRenderers = new List<IBackgroundRenderer>();
            VisualLines = new ReadOnlyCollection<VisualLine>(new VisualLine[0]);
        }

        public event EventHandler VisualLinesChanged;

        public IList<DocumentColorizingTransformer> LineTransformers { get; private set; }
        public IList<IBackgroundRenderer> BackgroundRenderers { get; private set; }
        public ReadOnlyCollection<VisualLine> VisualLines { get; private set; }
        public bool VisualLinesValid { get; private set; }

        public VisualLine GetOrConstructVisualLine(DocumentLine documentLine)
        {
            // A new VisualLine is built on every call, with no colorizers applied. AvalonEdit
            // instead hands back the line it already shows when that document line is visible.
            return new VisualLine(documentLine);
        }

        /// <summary>
        /// Called by the editor after its document changed.
        /// </summary>
        internal void Redraw()
        {
            TextDocument document = textArea.Document;
            VisualLines = Enumerable.Range(1, document.LineCount)
                .Select(n => new VisualLine(document.GetLineByNumber(n))).ToList().AsReadOnly();
            VisualLinesValid = true;
            if (VisualLinesChanged != null)
            {
                VisualLinesChanged(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// One document line shown as one row, one visual column per character.
    /// </summary>
    public class VisualLine
    {
        internal VisualLine(DocumentLine line)
        {
            FirstDocumentLine = line;
            LastDocumentLine = line;
        }

        public DocumentLine FirstDocumentLine { get; private set; }
        public DocumentLine LastDocumentLine { get; private set; }

        public int GetRelativeOffset(int visualColumn)
        {
            return visualColumn;
        }

        /// <summary>
        /// No text is formatted, so there is no text line to give.
        /// </summary>
        public TextLine GetTextLine(int visualColumn, bool isAtEndOfLine)
        {
            return null;
        }

        public int GetTextLineVisualStartColumn(TextLine textLine)
        {
            return 0;
        }
    }

    public abstract class DocumentColorizingTransformer
    {
        protected ITextRunConstructionContext CurrentContext { get; private set; }

        protected abstract void ColorizeLine(DocumentLine line);

        /// <summary>
        /// The action is never run, so colorizers change nothing here, unlike AvalonEdit, which
        /// applies it to each element in the range.
        /// </summary>
        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
        {
        }
    }

    public abstract class VisualLineElementGenerator
    {
        protected ITextRunConstructionContext CurrentContext { get; private set; }

        public abstract int GetFirstInterestedOffset(int startOffset);
        public abstract VisualLineElement ConstructElement(int offset);
    }

    public abstract class VisualLineElement
    {
        /// <summary>
        /// visualLength is dropped in this stub; AvalonEdit keeps it as the element's VisualLength.
        /// </summary>
        protected VisualLineElement(int visualLength, int documentLength)
        {
            DocumentLength = documentLength;
            TextRunProperties = new VisualLineElementTextRunProperties();
        }

        public int DocumentLength { get; private set; }
        public VisualLineElementTextRunProperties TextRunProperties { get; private set; }

        public abstract TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context);

        protected virtual void OnMouseDown(MouseButtonEventArgs e)
        {
        }
    }

    public class FormattedTextElement : VisualLineElement
    {
        public FormattedTextElement(TextLine text, int documentLength)
            : base(1, documentLength)
        {
            TextLine = text;
        }

        public TextLine TextLine { get; private set; }

        public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
        {
            return null;
        }
    }

    public class VisualLineElementTextRunProperties : TextRunProperties
    {
        /// <summary>
        /// The typeface, size and brushes below are fixed in this stub. In AvalonEdit these
        /// properties start from the text view's font, size and foreground.
        /// </summary>
        Typeface typeface = new Typeface("Segoe UI");
        TextDecorationCollection textDecorations;

        public override Typeface Typeface { get { return typeface; } }
        public override double FontRenderingEmSize { get { return 12; } }
        public override double FontHintingEmSize { get { return 12; } }
        public override TextDecorationCollection TextDecorations { get { return textDecorations; } }
        public override Brush ForegroundBrush { get { return Brushes.Black; } }
        public override Brush BackgroundBrush { get { return null; } }
        public override CultureInfo CultureInfo { get { return CultureInfo.CurrentUICulture; } }
        public override TextEffectCollection TextEffects { get { return null; } }

        public void SetTypeface(Typeface newTypeface)
        {
            typeface = newTypeface;
        }

        public void SetTextDecorations(TextDecorationCollection decorations)
        {
            textDecorations = decorations;
        }
    }

    public static class BackgroundGeometryBuilder
    {
        /// <summary>
        /// Nothing is laid out, so no segment has rectangles on screen.
        /// </summary>
        public static IEnumerable<Rect> GetRectsForSegment(TextView textView, ISegment segment)
        {
            return Enumerable.Empty<Rect>();
        }
    }
}
