/*
 * An AvalonEdit colorizer that checks every error segment for each line it draws and underlines
 * those that lie wholly within that line. A segment that crosses a line break is not underlined,
 * and a null collection leaves every line unchanged.
 */
using System.Windows;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ImmerseLib.View
{
    /// <summary>
    /// Underlines the spelling errors it is given where they lie on a line.
    /// </summary>
    class SpellingErrorTextTransformer : DocumentColorizingTransformer
    {
        public TextSegmentCollection<TextSegment> ErrorSegments { get; set; }

        protected override void ColorizeLine(DocumentLine line)
        {
            if (ErrorSegments == null)
            {
                return;
            }
            foreach (TextSegment seg in ErrorSegments)
            {
                if (seg.StartOffset >= line.Offset && seg.EndOffset <= line.EndOffset)
                {
                    ChangeLinePart(seg.StartOffset, seg.EndOffset,
                        element => element.TextRunProperties.SetTextDecorations(TextDecorations.Underline));
                }
            }
        }
    }
}
