/*
 * Checks how DocumentNotes finds notes in an AvalonEdit TextDocument. A line starting with "::" is
 * labelled by its text up to the next colon, and a block between "{:" and ":}" is labelled by its
 * first line. The tests cover offsets, labels and line numbers, rescans after edits that add or
 * break a marker, label updates after typing inside a note, clipping of segments to a range, and
 * which offsets count as inside a note.
 */
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ImmerseLib.Model;
using Xunit;

namespace ImmerseLib.Tests
{
    public class DocumentNotesTests
    {
        /// <summary>
        /// "Intro\n" takes offsets 0 to 5, so the "::" line starts at 6. That line is 24 characters
        /// long, so it ends at 30, on its newline. "{:" follows "Text " at 36.
        /// </summary>
        const string text = "Intro\n::Chapter one: the start\nText {:remember this\nsecond line:} end\n";

        /// <summary>
        /// Every test builds its notes here, with a folding manager on the same document.
        /// </summary>
        static DocumentNotes notesFor(TextDocument document)
        {
            DocumentNotes notes = new DocumentNotes(document);
            notes.setFoldingManager(new FoldingManager(document));
            return notes;
        }

        [Fact]
        public void LinesAndBlocksAreFoundWithTheirLabelsAndTexts()
        {
            TextDocument document = new TextDocument(text);
            DocumentNotes notes = notesFor(document);

            Assert.Equal(2, notes.Notes.Count);
            DocumentNote line = notes.Notes[0], block = notes.Notes[1];
            // Offset 6 is the first ':' of "::". The end is the newline after the line's text, not
            // the offset after it.
            Assert.Equal(6, line.StartOffset);
            Assert.Equal(text.IndexOf("\nText"), line.EndOffset);
            Assert.Equal("Chapter one", line.NoteLabel);
            Assert.Equal(" the start", line.NoteText);
            Assert.Equal(2, line.Line);
            Assert.Equal(text.IndexOf("{:"), block.StartOffset);
            Assert.Equal(text.IndexOf(" end"), block.EndOffset);
            Assert.Equal("remember this", block.NoteLabel);
            // A block's label is only its first line, while its text keeps every line between the
            // markers.
            Assert.Equal("remember this\nsecond line", block.NoteText);
        }

        [Fact]
        public void LabelsAreCutAtThirtyFiveCharacters()
        {
            DocumentNotes notes = notesFor(new TextDocument("::" + new string('x', 50) + "\n"));

            // 50 characters of label are cut to the first 35.
            Assert.Equal(new string('x', 35), notes.Notes.Single().NoteLabel);
        }

        [Fact]
        public void TypingOrBreakingAMarkerRescansTheNotes()
        {
            TextDocument document = new TextDocument(text);
            DocumentNotes notes = notesFor(document);

            document.Insert(0, "::new note\n");
            Assert.Equal(new[] { "new note", "Chapter one", "remember this" }, notes.Notes.Select(n => n.NoteLabel));
            Assert.Equal(3, notes.Notes[1].Line);

            // Removing ":}" leaves "{:" without an end, so the block is no longer a note.
            document.Replace(document.Text.IndexOf(":}"), 2, "");
            Assert.Equal(new[] { "new note", "Chapter one" }, notes.Notes.Select(n => n.NoteLabel));
        }

        [Fact]
        public void ANoteReplacedByARescanNoLongerFollowsTheLines()
        {
            TextDocument document = new TextDocument(text);
            DocumentNotes notes = notesFor(document);
            DocumentNote replaced = notes.Notes[0];
            document.Insert(0, "::new note\n");
            int line = replaced.Line;

            document.Insert(document.Text.IndexOf("Intro"), "more\n");

            Assert.Equal(4, notes.Notes[1].Line);
            Assert.Equal(line, replaced.Line);
        }

        [Fact]
        public void TypingInsideANoteUpdatesItsLabel()
        {
            TextDocument document = new TextDocument(text);
            DocumentNotes notes = notesFor(document);
            DocumentNote block = notes.Notes[1];

            // Inserting right after "{:" keeps the same note object rather than building a new
            // one, and its label grows to "Do remember this".
            document.Insert(block.StartOffset + 2, "Do ");

            Assert.Same(block, notes.Notes[1]);
            Assert.Equal("Do remember this", block.NoteLabel);
        }

        [Fact]
        public void SegmentsAreClippedToTheRange()
        {
            DocumentNotes notes = notesFor(new TextDocument(text));
            int blockStart = text.IndexOf("{:");

            // The range starts three characters into the block, so the line note before it is left
            // out and the block's segment starts at the range start.
            TextSegment[] segments = notes.getSegments(blockStart + 3, text.Length).ToArray();

            Assert.Single(segments);
            Assert.Equal(blockStart + 3, segments[0].StartOffset);
            Assert.Equal(text.IndexOf(" end"), segments[0].EndOffset);
        }

        [Fact]
        public void ANoteHoldsTheOffsetsAfterItsStartUpToItsEnd()
        {
            DocumentNotes notes = notesFor(new TextDocument(text));
            DocumentNote block = notes.Notes[1];

            // The start offset itself is outside the note and the end offset is inside, so a note
            // covers StartOffset+1 through EndOffset.
            Assert.Null(notes.GetNoteFromOffset(block.StartOffset));
            Assert.Same(block, notes.GetNoteFromOffset(block.StartOffset + 1));
            Assert.Same(block, notes.GetNoteFromOffset(block.EndOffset));
            Assert.Null(notes.GetNoteFromOffset(block.EndOffset + 1));
        }
    }
}
