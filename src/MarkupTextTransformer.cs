/*
 * Renders light markup in an AvalonEdit view by restyling parts of each visual line as it is
 * built. Text between underscores is made italic, text between asterisks is made bold, and the
 * ranges the document model's notes report for the line are made oblique. The changes are applied
 * in that order, so a later style change can override an earlier one where their ranges overlap.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using ImmerseLib.Model;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace ImmerseLib
{
    /// <summary>
    /// A TextTransformer that renders italics when given simple text makup
    /// Taken from: http://stackoverflow.com/questions/5729592/bold-italic-underline-for-editor-avalonedit-or-icsharpcode-texteditor
    /// </summary>
    internal class MarkupTextTransformer : DocumentColorizingTransformer
    {
        DocumentModel _docModel;

        public MarkupTextTransformer(DocumentModel docModel)
        {
            _docModel = docModel;
        }

        /// <summary>
        /// Each change is queued with ChangeLinePart and takes document offsets, so the regex match
        /// positions, which are relative to the line text, are shifted by the line's start offset.
        /// </summary>
        protected override void ColorizeLine(DocumentLine line)
        {
            int lineStartOffset = line.Offset;
            string text = CurrentContext.Document.GetText(line);

            // Matches an underscore, any run of non-underscores, then an underscore, with the
            // delimiters included. For example, "_a_ b _c_" gives two italic spans, and "__" is a
            // span with empty content.
            Regex italicsPattern = new Regex("_[^_]*_", RegexOptions.Compiled);
            Regex boldPattern = new Regex("(?<!/)\\*(?!/)[^\\*]*(?<!/)\\*(?!/)", RegexOptions.Compiled);

            MatchCollection italicsMatch = italicsPattern.Matches(text);
            foreach(Match match in italicsMatch) {
                ChangeLinePart(
                    lineStartOffset + match.Index,
                    lineStartOffset + match.Index + match.Length,
                    element => {
                        Typeface tf = element.TextRunProperties.Typeface;
                        // The weight is forced back to Normal here, but the bold pass that follows
                        // keeps the existing style, so text that is both underscored and starred
                        // ends up bold italic.
                        element.TextRunProperties.SetTypeface(new Typeface(tf.FontFamily, FontStyles.Italic, FontWeights.Normal, tf.Stretch));
                    }
                );
            }

            MatchCollection boldMatch = boldPattern.Matches(text);
            foreach(Match match in boldMatch) {
                ChangeLinePart(
                    lineStartOffset + match.Index,
                    lineStartOffset + match.Index + match.Length,
                    element => {
                        Typeface tf = element.TextRunProperties.Typeface;
                        // Only the weight changes here; tf.Style is carried over so that italics
                        // from the first pass survive.
                        element.TextRunProperties.SetTypeface(new Typeface(tf.FontFamily, tf.Style, FontWeights.Bold, tf.Stretch));
                    }
                );
            }

            // perform notekeeping colorization
            {
                // Note segments are used with their own StartOffset and EndOffset, with no line
                // offset added.
                TextSegmentCollection<TextSegment> noteSegments =
                   _docModel.Notes.getSegments(line.Offset, line.EndOffset);

                foreach(TextSegment seg in noteSegments) {
                    ChangeLinePart(
                        seg.StartOffset,
                        seg.EndOffset,
                        element => {
                            Typeface tf = element.TextRunProperties.Typeface;
                            // Oblique with Normal weight is applied last, so it replaces any
                            // italic or bold set earlier on the same text.
                            element.TextRunProperties.SetTypeface(new Typeface(tf.FontFamily, FontStyles.Oblique, FontWeights.Normal, tf.Stretch));
                        }
                    );
                }
            }
        }

        private static void setItalics(VisualLineElement element)
        {
            Typeface tf = element.TextRunProperties.Typeface;
            element.TextRunProperties.SetTypeface(new Typeface(tf.FontFamily, FontStyles.Italic, FontWeights.Normal, tf.Stretch));

        }

        private static void setBold(VisualLineElement element)
        {
            Typeface tf = element.TextRunProperties.Typeface;
            element.TextRunProperties.SetTypeface(new Typeface(tf.FontFamily, tf.Style, FontWeights.Bold, tf.Stretch));

        }

        private static void setNotekeeping(VisualLineElement element)
        {
            Typeface tf = element.TextRunProperties.Typeface;
            element.TextRunProperties.SetTypeface(new Typeface(tf.FontFamily, FontStyles.Oblique, FontWeights.Normal, tf.Stretch));
        }
    }
}
