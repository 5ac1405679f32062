/*
 * Embeds a folding line element's prepared TextLine as one object in WPF text formatting. The
 * object takes the space of a single character. Its size, bounding box and drawing all read that
 * same line, so they agree on width, height and baseline, and a line may break on either side of
 * it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace ImmerseLib.View
{
    /// <summary>
    /// Draws a folding line element's text line inside a box drawn with the outline pen.
    /// </summary>
    internal sealed class FoldingLineTextRun : TextEmbeddedObject
    {
        readonly FoldingLineElement _element;
        readonly TextRunProperties _properties;
        readonly Pen _outlinePen;

        public FoldingLineTextRun(FoldingLineElement element, TextRunProperties properties, Pen outlinePen)
        {
            _element = element;
            _properties = properties;
            _outlinePen = outlinePen;
        }

        public override LineBreakCondition BreakBefore { get { return LineBreakCondition.BreakPossible; } }
        public override LineBreakCondition BreakAfter { get { return LineBreakCondition.BreakPossible; } }
        public override bool HasFixedSize { get { return true; } }
        /// <summary>
        /// The run supplies no characters of its own; the formatter only counts its Length of 1.
        /// </summary>
        public override CharacterBufferReference CharacterBufferReference { get { return new CharacterBufferReference(); } }
        public override int Length { get { return 1; } }
        public override TextRunProperties Properties { get { return _properties; } }

        public override TextEmbeddedObjectMetrics Format(double remainingParagraphWidth)
        {
            TextLine text = _element.TextLine;
            // The width includes trailing whitespace, so spaces at the end of the folded text
            // widen the box too.
            return new TextEmbeddedObjectMetrics(text.WidthIncludingTrailingWhitespace, text.Height, text.Baseline);
        }

        public override Rect ComputeBoundingBox(bool rightToLeft, bool sideways)
        {
            TextLine text = _element.TextLine;
            // The box is measured from the baseline; a baseline of 12 and a height of 16 give a
            // box from -12 to 4.
            return new Rect(0, -text.Baseline, text.WidthIncludingTrailingWhitespace, text.Height);
        }

        /// <summary>
        /// The origin is on the baseline, so the text line is drawn from its top.
        /// </summary>
        public override void Draw(DrawingContext drawingContext, Point origin, bool rightToLeft, bool sideways)
        {
            TextLine text = _element.TextLine;
            Point top = new Point(origin.X, origin.Y - text.Baseline);
            text.Draw(drawingContext, top, InvertAxes.None);
            // The outline is drawn after the text, on top of it, and has no fill.
            drawingContext.DrawRectangle(null, _outlinePen, new Rect(top, new Size(text.WidthIncludingTrailingWhitespace, text.Height)));
        }
    }
}
