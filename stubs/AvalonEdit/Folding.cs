/*
 * Stand-in for AvalonEdit's folding bookkeeping (ICSharpCode.AvalonEdit.Folding): the foldings of
 * a document, their folded state and titles, on positions that follow edits. Nothing is drawn.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class NewFolding
    {
        public NewFolding(int start, int end)
        {
            StartOffset = start;
            EndOffset = end;
        }

        public int StartOffset { get; set; }
        public int EndOffset { get; set; }
        public string Name { get; set; }
        public bool DefaultClosed { get; set; }
    }

    /// <summary>
    /// A folding on the document. Text typed at its start goes before it and text typed at its end
    /// goes after it, so neither edge grows.
    /// </summary>
    public class FoldingSection
    {
        readonly TextAnchor start;
        readonly TextAnchor end;

        internal FoldingSection(TextDocument document, int startOffset, int endOffset)
        {
            start = document.CreateAnchor(startOffset);
            end = document.CreateAnchor(endOffset);
            end.staysBeforeInsertion = true;
        }

        public int StartOffset { get { return start.Offset; } }
        public int EndOffset { get { return end.Offset; } }
        public bool IsFolded { get; set; }
        public string Title { get; set; }
    }

    public class FoldingManager
    {
        readonly TextDocument document;
        List<FoldingSection> foldings = new List<FoldingSection>();

        public FoldingManager(TextDocument document)
        {
            this.document = document;
        }

        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager(textArea.Document);
        }

        public static void Uninstall(FoldingManager manager)
        {
            manager.foldings.Clear();
        }

        /// <summary>
        /// A folding that is still there keeps its folded state; a new one takes DefaultClosed.
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            List<FoldingSection> updated = new List<FoldingSection>();
            foreach (NewFolding nf in newFoldings)
            {
                FoldingSection fs = foldings.FirstOrDefault(f => f.StartOffset == nf.StartOffset && f.EndOffset == nf.EndOffset);
                if (fs == null)
                {
                    fs = new FoldingSection(document, nf.StartOffset, nf.EndOffset) { IsFolded = nf.DefaultClosed };
                }
                fs.Title = nf.Name;
                updated.Add(fs);
            }
            foldings = updated;
        }

        /// <summary>
        /// The foldings that start at the offset.
        /// </summary>
        public ReadOnlyCollection<FoldingSection> GetFoldingsAt(int offset)
        {
            return foldings.Where(f => f.StartOffset == offset).ToList().AsReadOnly();
        }

        /// <summary>
        /// The foldings that hold the offset inside them, not on an edge.
        /// </summary>
        public ReadOnlyCollection<FoldingSection> GetFoldingsContaining(int offset)
        {
            return foldings.Where(f => f.StartOffset < offset && offset < f.EndOffset).ToList().AsReadOnly();
        }
    }
}
