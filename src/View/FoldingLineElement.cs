/*
 * Renders a folded region as an inline element drawn with the given outline pen, and unfolds that
 * region on a left double-click. Each text run it builds gets this element's pen and run
 * properties, and other mouse presses go to the base handling.
 */
#region Using directives

    using System.Windows.Media;
    using System.Windows.Media.TextFormatting;
    using ICSharpCode.AvalonEdit.Folding;
    using ICSharpCode.AvalonEdit.Rendering;
    using System.Windows.Input;

#endregion

namespace ImmerseLib.View
{
    /// <summary>
    /// Shows folding line [...], a bit redundant when we've already got boxes.
    /// </summary>
    internal sealed class FoldingLineElement : FormattedTextElement
    {
        readonly Pen _outlinePen;
        readonly FoldingSection fs;


        public FoldingLineElement(FoldingSection fs, TextLine text, int documentLength, Pen outlinePen)
            : base(text, documentLength)
        {
            this.fs = fs;
            _outlinePen = outlinePen;
        }

        public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
        {
            return new FoldingLineTextRun(this, this.TextRunProperties, _outlinePen);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Only a left double-click clears IsFolded on the stored section. Marking the event
            // handled stops it from routing on to other handlers.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                fs.IsFolded = false;
                e.Handled = true;
            }
            else
            {
                base.OnMouseDown(e);
            }
        }
    }
}
