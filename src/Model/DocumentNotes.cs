/*
 * Finds notes in an AvalonEdit TextDocument with one regex and keeps one DocumentNote per match,
 * anchored so its bounds follow edits. A note is either a line starting with "::" up to its line
 * break, or a "{:" … ":}" block with at most 2000 characters between the markers. Each scan
 * rebuilds every note and its NewFolding, pushes the foldings to the FoldingManager, and disposes
 * the previous notes' event subscriptions. Edits that could create, split or break a note trigger
 * a full rescan. Other edits inside a folding raise NoteSectionChanged, so notes refresh their
 * labels and folding titles.
 */
using ImmerseLib.Model;
using ImmerseLib.Util;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace ImmerseLib.Model
{
    public class DocumentNotes : BaseModel
    {
        private const char openChar = '{';
        private const char closeChar = '}';
        private const char innerChar = ':';
        private const string openReg = @"\{"; // regex escaped
        private const string closeReg = @"\}"; // regex escaped
        private const string innerReg = @":"; // regex escaped
        /// <summary>
        /// First branch: with Multiline, "^" matches at every line start, and the lazy match stops
        /// before the first \r or \n, so a "::" line only matches when a line break follows it.
        /// Second branch: (?s:) lets "." cross line breaks, and the lazy quantifier ends the block
        /// at the nearest ":}".
        /// </summary>
        private const string regString = @"^::.*?(?=[\r\n])|\{:(?s:.{0,2000}?):\}";
        /// <summary>
        /// One DocumentNotes per TextDocument; a newer instance for the same document replaces the
        /// entry, and an entry goes when its document is no longer used.
        /// </summary>
        private static ConditionalWeakTable<TextDocument, DocumentNotes> notesMapper = new ConditionalWeakTable<TextDocument, DocumentNotes>();
        public static readonly string NoteSingleOpen = string.Format("{0}{1}", innerChar, innerChar);
        public static readonly string NoteOpen = string.Format("{0}{1}", openChar, innerChar);
        public static readonly string NoteClose = string.Format("{0}{1}", innerChar, closeChar);
        /// <summary>
        /// Built once for all instances; Multiline is what makes "^" match after each line break
        /// rather than only at the start of the text.
        /// </summary>
        static Regex noteRegex = new Regex(regString, RegexOptions.Multiline | RegexOptions.Compiled);

        public event NoteSectionChangedEventHandler NoteSectionChanged;
        public event LineCountChangedEventHandler LineCountChanged;

        internal TextDocument _document;

        /// <summary>
        /// The setter disposes the notes it replaces so they stop listening to NoteSectionChanged
        /// and LineCountChanged; without this, stale notes would keep reacting to edits.
        /// </summary>
        public List<DocumentNote> Notes
        {
            get
            {
                return _notes;
            }
            private set
            {
                if (_notes != null)
                {
                    foreach (var n in _notes) { n.dispose(); }
                }
                _notes = value;
                OnNotifyPropertyChanged("Notes");
            }
        }
        List<DocumentNote> _notes = new List<DocumentNote>();
        /// <summary>
        /// Holds the foldings from the last scan so that setFoldingManager can apply them when the
        /// manager arrives after the scan.
        /// </summary>
        List<NewFolding> _foldingList;
        FoldingManager _foldingManager;

        /// <summary>
        /// Returns the DocumentNotes most recently constructed for this document, or null if none
        /// is mapped.
        /// </summary>
        public static DocumentNotes getNotes(TextDocument document)
        {
            DocumentNotes notes;
            if (notesMapper.TryGetValue(document, out notes))
            {
                return notes;
            }
            return null;
        }

        

        public DocumentNotes(TextDocument document)
        {
            this._document = document;
            this._document.Changed += _document_Changed;
            this._document.LineCountChanged += _document_LineCountChanged;
            // Passing -1 matches no note, so every folding from the first scan is closed by
            // default.
            createNotes(-1);
            // ConditionalWeakTable.Add throws on an existing key, so any earlier entry for the
            // document is removed first.
            notesMapper.Remove(document);
            notesMapper.Add(document, this);
        }

        /// <summary>
        /// Re-raises the document's line-count change with this object as sender; each DocumentNote
        /// listens to it to keep its Line current.
        /// </summary>
        void _document_LineCountChanged(object sender, EventArgs e)
        {
            if (LineCountChanged != null)
            {
                LineCountChanged(this, e);
            }
        }

        /// <summary>
        /// Decides whether an edit may have changed where notes begin or end. If so, it rescans
        /// everything; otherwise it only notifies notes when the edit lies inside a folding.
        /// </summary>
        void _document_Changed(object sender, DocumentChangeEventArgs e)
        {
            bool forceUpdate = false;
            if (e.InsertionLength > 0)
            {
                // DocumentModel calls setFoldingManager right after construction; without a
                // manager this throws.
                if (this._foldingManager.GetFoldingsAt(e.Offset + e.InsertionLength).Count > 0)
                {
                    forceUpdate = true;
                }
                // A line break inserted into a line that starts with "::" splits a single-line
                // note, whose match ends at the first line break.
                if (e.InsertedText.Contains('\n') && _document.GetText(_document.GetLineByOffset(e.Offset)).StartsWith(DocumentNotes.NoteSingleOpen))
                {
                    forceUpdate = true;
                }
                if (e.InsertedText.Contains(openChar) || e.InsertedText.Contains(closeChar) || e.InsertedText.Contains(innerChar))
                {
                    forceUpdate = true;
                }
                // Bounds check so that Offset - 1 and Offset + InsertionLength both index inside
                // the text.
                if (e.Offset > 0 && e.Offset + e.InsertionLength < _document.Text.Length)
                {
                    // Example: in "{:a:}", inserting "x" at offset 1 gives "{x:a:}". Text[0] is
                    // '{' and text[2] is ':', so the "{:" marker was split and a rescan is needed.
                    if (_document.Text[e.Offset - 1] == openChar && _document.Text[e.Offset + e.InsertionLength] == innerChar ||
                        _document.Text[e.Offset - 1] == innerChar && _document.Text[e.Offset + e.InsertionLength] == innerChar ||
                        _document.Text[e.Offset - 1] == innerChar && _document.Text[e.Offset + e.InsertionLength] == closeChar)
                    {
                        //force update when text is inserted between characters
                        forceUpdate = true;
                    }
                }
            }
            if (e.RemovalLength > 0)
            {
                //if the removal contained a {, }, or :
                if (e.RemovedText.Contains(openChar) || e.RemovedText.Contains(closeChar) || e.RemovedText.Contains(innerChar))
                {
                    forceUpdate = true;
                }
                // A removed line break can join following text onto a line that starts with "::",
                // which lengthens that single-line note.
                if (e.RemovedText.Contains('\n') && _document.GetText(_document.GetLineByOffset(e.Offset)).StartsWith(DocumentNotes.NoteSingleOpen))
                {
                    forceUpdate = true;
                }
                // For a pure removal InsertionLength is 0, so these checks look at the two
                // characters that became neighbours. Example: removing "x" from "{x:" leaves '{'
                // next to ':', which forms a new "{:".
                if (e.Offset > 0 && e.Offset + e.InsertionLength < _document.Text.Length)
                {
                    if (_document.Text[e.Offset - 1] == openChar && _document.Text[e.Offset + e.InsertionLength] == innerChar // {:
                        || _document.Text[e.Offset - 1] == innerChar && _document.Text[e.Offset + e.InsertionLength] == innerChar // ::
                        || _document.Text[e.Offset - 1] == innerChar && _document.Text[e.Offset + e.InsertionLength] == closeChar)// :}
                    {
                        //force update when text is removed between characters
                        forceUpdate = true;
                    }
                    // A removal that leaves ':' right after a line break may put "::" at a line
                    // start and create a single-line note.
                    if (_document.Text[e.Offset - 1] == '\n' && _document.Text[e.Offset + e.InsertionLength] == innerChar)
                    {
                        forceUpdate = true;
                    }
                }
            }
            if (forceUpdate)
            {
                // Notes that span the end of the edit get DefaultClosed false in createNotes, so
                // the note being edited is not created folded.
                createNotes(e.Offset + e.InsertionLength);
            }
            else
            {
                //the {: or :} short-strings were not changed, so the folded regions are not messed up
                //however when notes are not formed yet, if they are typed into a line with a note, have a width < maxwidth, and folding should be applied
                //so as long as any of the text deletion/insertion happeneded within a folded region, we need to force facades to be recreated
                if (this._foldingManager.GetFoldingsContaining(e.Offset).Count > 0)
                {
                    // Each live DocumentNote subscribes to this event and refreshes its label only
                    // when the edit offset falls within its own range.
                    if (NoteSectionChanged != null)
                    {
                        Stopwatch watch = new Stopwatch();
                        watch.Start();
                        NoteSectionChanged(this, e);
                        Logger.Log(LogLevel.Info, LogCategory.Performance, "Time to process note section change: " + watch.Elapsed);

                    }
                }
            }
        }

        /// <summary>
        /// Full rescan of the whole text. It builds new notes and foldings, hands the foldings to
        /// the manager if there is one, and then swaps the note list, which disposes the old notes.
        /// invalidationOffset picks the note whose folding should not start closed.
        /// </summary>
        void createNotes(int invalidationOffset)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();

            List<DocumentNote> newNotes = new List<DocumentNote>();
            this._foldingList = new List<NewFolding>();
            foreach (Match match in noteRegex.Matches(this._document.Text))
            {
                DocumentNote n = new DocumentNote(this, match.Index, match.Index + match.Length);
                n.NoteDeleted += n_NoteDeleted;
                // Example: a note spanning 10..20 with invalidationOffset 15 is left open. With -1
                // nothing matches, because StartOffset is never negative.
                if (n.StartOffset <= invalidationOffset && invalidationOffset <= n.EndOffset)
                {
                    n.NewFolding.DefaultClosed = false;
                }
                this._foldingList.Add(n.NewFolding);
                newNotes.Add(n);
            }
            if (this._foldingManager != null)
            {
                // Regex matches come in document order, so the folding list is sorted by start
                // offset as UpdateFoldings expects. -1 means there is no error offset.
                this._foldingManager.UpdateFoldings(this._foldingList, -1);
            }
            Notes = newNotes;
            Logger.Log(LogLevel.Debug, LogCategory.Performance, "Scanning for notes took: " + watch.Elapsed);
        }

        void n_NoteDeleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// True when the offset lies inside some note (start exclusive, end inclusive) and any
        /// folded section contains that offset. The folded section does not have to be the note's
        /// own.
        /// </summary>
        public bool IsOffsetInFoldedNote(int offset)
        {
            foreach (DocumentNote n in _notes)
            {
                if (n.containsOffset(offset))
                {
                    foreach (FoldingSection fs in FoldingManager.GetFoldingsContaining(offset))
                    {
                        if (fs.IsFolded)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the part of each note that overlaps the range. Example: a note at 10..20 and a
        /// range of 15..30 give a segment of 15..20; notes outside the range add nothing.
        /// </summary>
        internal TextSegmentCollection<TextSegment> getSegments(int startOffset, int endOffset)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            var collection = new TextSegmentCollection<TextSegment>();
            foreach (var note in this._notes)
            {
                var segment = note.getOverlapSegment(startOffset, endOffset);
                if (segment != null)
                {
                    collection.Add(segment);
                }
            }
            Logger.Log(LogLevel.Debug, LogCategory.Performance, "Time to refresh note markup segments: " + watch.Elapsed);

            return collection;
        }

        internal FoldingManager FoldingManager
        {
            get
            {
                return _foldingManager;
            }
        }

        /// <summary>
        /// Stores the manager and applies the foldings from the last scan. A null manager is
        /// accepted, but _document_Changed dereferences the manager on inserts and in its no-rescan
        /// path.
        /// </summary>
        internal void setFoldingManager(FoldingManager foldingManager)
        {
            this._foldingManager = foldingManager;
            if (this._foldingManager != null)
            {
                this._foldingManager.UpdateFoldings(this._foldingList, -1);
            }
        }

        /// <summary>
        /// Returns the first note whose range contains the offset, using containsOffset's
        /// start-exclusive, end-inclusive rule, or null if none does.
        /// </summary>
        internal DocumentNote GetNoteFromOffset(int offset)
        {
            foreach (DocumentNote note in this._notes)
            {
                if (note.containsOffset(offset))
                {
                    return note;
                }
            }
            return null;
        }
    }


    /// <summary>
    /// One matched note. Two TextAnchors track its bounds as the text shifts, and it derives a
    /// label and a NewFolding from its text. It follows the owner's NoteSectionChanged and
    /// LineCountChanged events until dispose or anchor deletion.
    /// </summary>
    public class DocumentNote : BaseModel
    {
        public event NoteDeletedEventHandler NoteDeleted;
        public string NoteText
        {
            get
            {
                // Reads through _end inclusive, so a block note includes its closing '}' and a
                // single-line note includes the following line-break character. Example:
                // "{:t:body:}" yields "body", and "{:abc:}" yields "abc".
                return getSanitisedNoteText(this._start.Document.GetText(this._start.Offset, this._end.Offset - this._start.Offset + 1));
            }
        }
        public string NoteLabel { get { return _noteLabel; } private set { _noteLabel = value; this.OnNotifyPropertyChanged("NoteLabel"); } }
        const int MaxLabelLength = 35;
        public int StartOffset { get { return this._start.Offset; } }
        /// <summary>
        /// Example: for "{:abc:}" at offset 0, _end sits on '}' at 6, so EndOffset is 7. For
        /// "::abc\n" at offset 0, _end is at 5, the line break, and EndOffset is 5.
        /// </summary>
        public int EndOffset { get { return this.isSingleLine ? this._end.Offset : this._end.Offset + 1; } }
        public NewFolding NewFolding { get; private set; }

        private string _noteText = string.Empty;
        private string _noteLabel = string.Empty;
        /// <summary>
        /// Set once when either anchor is deleted; it stops the label and line handlers from acting
        /// on the note.
        /// </summary>
        private bool IsDeleted { get; set; }
        private int _line;
        public int Line
        {
            get
            {
                return _line;
            }
            private set
            {
                this._line = value;
                this.OnNotifyPropertyChanged("Line");
            }
        }

        private DocumentNotes _docNotes;
        private TextAnchor _start;
        private TextAnchor _end;
        private NoteSectionChangedEventHandler _noteChangeHandler;
        private bool isSingleLine;
        /// <summary>
        /// A single-line fold reaches one character past EndOffset so that it covers the line-break
        /// character. Example: for "::abc\n", this gives 6.
        /// </summary>
        int FoldingEndOffset { get { return EndOffset + (isSingleLine ? 1 : 0); } }

        public DocumentNote(DocumentNotes notes, int start, int end)
        {
            this._docNotes = notes;
            this._noteChangeHandler = new NoteSectionChangedEventHandler(notes_NoteSectionChanged);
            this._docNotes.NoteSectionChanged += this._noteChangeHandler;
            this._docNotes.LineCountChanged += _docNotes_LineCountChanged;
            this._start = notes._document.CreateAnchor(start);
            this._end = notes._document.CreateAnchor(end);
            // Uses the full match text, because _end still points just past the match at this
            // point.
            if (getFullNoteText().StartsWith(DocumentNotes.NoteSingleOpen))
            {
                isSingleLine = true;
            }
            else
            {
                // For a block note, _end moves onto the closing '}'. Example: for a match spanning
                // 0..7, _end goes to 6. Only this anchor's Deleted event is subscribed below.
                this._end = notes._document.CreateAnchor(end - 1);
            }
            this._start.Deleted += anchor_Deleted;
            this._end.Deleted += anchor_Deleted;
            // Sets the field rather than the property, so no change notification is raised during
            // construction.
            this._line = _start.Line;
            // The label must exist before createNewfolding, because the folding takes its Name
            // from NoteLabel.
            this.updateNoteLabel();
            this.NewFolding = this.createNewfolding();
            this.IsDeleted = false;
        }

        /// <summary>
        /// Raises the Line notification only when the start anchor has actually moved to another
        /// line.
        /// </summary>
        void _docNotes_LineCountChanged(object sender, EventArgs e)
        {
            if (!IsDeleted)
            {
                if (_start.Line != _line)
                {
                    Line = _start.Line;
                }
            }
        }

        /// <summary>
        /// Detaches the note from NoteSectionChanged and LineCountChanged.
        /// </summary>
        public void dispose()
        {
            _docNotes.NoteSectionChanged -= this._noteChangeHandler;
            _docNotes.LineCountChanged -= _docNotes_LineCountChanged;
        }

        /// <summary>
        /// Runs for edits within this note's range, with both ends inclusive. It refreshes the
        /// label and then retitles the folding that starts at StartOffset and ends at
        /// FoldingEndOffset. Any other folding starting at the same offset is only logged.
        /// </summary>
        private void notes_NoteSectionChanged(object sender, DocumentChangeEventArgs e)
        {
            if (!IsDeleted && this.StartOffset <= e.Offset && e.Offset <= this.EndOffset)
            {
                this.updateNoteLabel();
                foreach (FoldingSection fs in this._docNotes.FoldingManager.GetFoldingsAt(this.StartOffset))
                {
                    if (fs.EndOffset == this.FoldingEndOffset)
                    {
                        fs.Title = this.NoteLabel;
                    }
                    else
                    {
                        Logger.Log(LogLevel.Trace, String.Format("start matched, end didn't. FS start: {0}, end: {1}", fs.StartOffset, fs.EndOffset));
                    }
                }
            }
        }

        private string getSanitisedNoteText(string wholeNote)
        {
            string s = removeNoteMarkup(wholeNote);
            // NoteSingleOpen[1] is ':', so everything up to and including the first colon left
            // after the markers is dropped.
            int colon = s.IndexOf(DocumentNotes.NoteSingleOpen[1]);
            if (colon != -1)
            {
                s = s.Substring(colon + 1);
            }
            return s;
        }

        /// <summary>
        /// Trims whitespace, drops the two opening marker characters, and strips a trailing ":}" if
        /// present. A string of two characters or fewer comes back empty if it starts with "::" and
        /// unchanged otherwise. Example: "{:abc:" becomes "abc:".
        /// </summary>
        private string removeNoteMarkup(string wholeNote)
        {
            string s = wholeNote.Trim();
            if (s.Length <= 2)
            {
                if (s.StartsWith(DocumentNotes.NoteSingleOpen))
                {
                    return "";
                }
                else
                {
                    return s;
                }
            }
            s = s.Substring(2);
            if (s.EndsWith(DocumentNotes.NoteClose))
            {
                s = s.Substring(0, s.Length - 2);
            }
            return s;
        }

        /// <summary>
        /// Ends just before _end, so it excludes a block note's '}' and a single-line note's line
        /// break.
        /// </summary>
        private string getFullNoteText()
        {
            return this._start.Document.GetText(this._start.Offset, this._end.Offset - this._start.Offset);
        }

        /// <summary>
        /// The label is the text after the markers, cut at the first colon, line break or carriage
        /// return, and at most MaxLabelLength (35) characters long. Example: "{:Chapter
        /// one\nmore:}" gives "Chapter one". Each candidate index is at most s.Length, so Substring
        /// stays in range.
        /// </summary>
        private void updateNoteLabel()
        {
            string s = this.getFullNoteText();
            s = removeNoteMarkup(s);

            int colon = s.IndexOf(DocumentNotes.NoteSingleOpen[1]);
            int lineFeed = s.IndexOf('\n');
            int carriageReturn = s.IndexOf('\r');

            colon = colon == -1 ? s.Length : colon;
            lineFeed = lineFeed == -1 ? s.Length : lineFeed;
            carriageReturn = carriageReturn == -1 ? s.Length : carriageReturn;

            int index = Math.Min(Math.Min(colon, lineFeed), carriageReturn);
            index = Math.Min(index, MaxLabelLength);

            this.NoteLabel = s.Substring(0, Math.Min(Math.Max(s.Length, 0), index));
            // NoteText is computed from the document, so its notification is raised here whenever
            // the label is refreshed.
            this.OnNotifyPropertyChanged("NoteText");
        }

        private NewFolding createNewfolding()
        {
            return new NewFolding(this.StartOffset, this.FoldingEndOffset)
            {
                DefaultClosed = true,
                Name = this.NoteLabel,
            };
        }

        /// <summary>
        /// Reports deletion only once, even when both anchors are deleted.
        /// </summary>
        private void anchor_Deleted(object sender, EventArgs e)
        {
            if (!IsDeleted)
            {
                IsDeleted = true;
                if (NoteDeleted != null)
                {
                    NoteDeleted(this, e);
                }
            }
        }

        internal TextSegment getOverlapSegment(int startOffset, int endOffset)
        {
            // The note's end counts as inside the range, while the range's end does not count as
            // inside the note. Example: a note at 10..20 overlaps the range 20..25 as the empty
            // segment 20..20.
            if (startOffset <= this.EndOffset && this.StartOffset < endOffset)
            {
                return new TextSegment()
                {
                    StartOffset = Math.Max(startOffset, this.StartOffset),
                    EndOffset = Math.Min(endOffset, this.EndOffset)
                };
            }
            return null;
        }

        internal bool containsOffset(int offset)
        {
            // StartOffset itself does not count as inside the note, while EndOffset does. Example:
            // for a note at 10..17, offset 10 is false and offsets 11 through 17 are true.
            return this.EndOffset >= offset && this.StartOffset < offset;
        }
    }
}
