/*
 * Shows a span of underscore markup in italics inside an AvalonEdit visual line, taking one visual
 * column per document character. When its run is built, the element reads its own text from the
 * document at the offset of its start column.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using ICSharpCode.AvalonEdit.Rendering;

namespace ImmerseLib
{
    /// <summary>
    /// A span of underscore markup, e.g. "_word_", shown in italics.
    /// </summary>
    class MarkupTextElement : VisualLineElement
    {
        private readonly VisualLine _visualLine;

        public MarkupTextElement(VisualLine visualLine, int length)
            : base(length, length)
        {
            _visualLine = visualLine;
        }

        public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
        {
            Typeface tf = TextRunProperties.Typeface;
            // The weight is forced to normal, and the family and stretch are kept.
            TextRunProperties.SetTypeface(new Typeface(tf.FontFamily, FontStyles.Italic, FontWeights.Normal, tf.Stretch));
            int offset = _visualLine.FirstDocumentLine.Offset + _visualLine.GetRelativeOffset(startVisualColumn);
            return new TextCharacters(context.Document.GetText(offset, DocumentLength), TextRunProperties);
        }
    }
}
