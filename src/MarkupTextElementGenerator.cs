using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ImmerseLib
{
    class MarkupTextElementGenerator : VisualLineElementGenerator
    {
        /// <summary>
        /// Matches one underscore, then any run of non-underscore characters (newlines included),
        /// then a closing underscore; "__" matches with an empty span between.
        /// </summary>
        static readonly Regex italRegex = new Regex(@"_[^_]*_", RegexOptions.Compiled);

        private Match FindMatch(int startOffset)
        {
            // fetch the end offset of the VisualLine being generated
            int endOffset = CurrentContext.VisualLine.LastDocumentLine.EndOffset;
            TextDocument document = CurrentContext.Document;
            // The search runs from startOffset to the end of the last document line of this visual
            // line, so a marked span never reaches past that line.
            string relevantText = document.GetText(startOffset, endOffset - startOffset);
            return italRegex.Match(relevantText);
        }

        /// Gets the first offset >= startOffset where the generator wants to construct an element.
        /// Return -1 to signal no interest.
        public override int GetFirstInterestedOffset(int startOffset)
        {
            Match m = FindMatch(startOffset);
            // Match.Index is relative to relevantText, so startOffset is added back to give a
            // document offset.
            return m.Success ? (startOffset + m.Index) : -1;
        }

        public override VisualLineElement ConstructElement(int offset)
        {
            Match m = FindMatch(offset);
            // An element is only built when the match starts exactly at this offset; otherwise
            // null lets other generators handle the text.
            if (m.Success && m.Index == 0)
                return new MarkupTextElement(CurrentContext.VisualLine, m.Length);
            else
                return null;
        }
    }
}
