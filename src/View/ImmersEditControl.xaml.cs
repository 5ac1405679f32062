/*
 * Wraps an AvalonEdit text editor in a WPF control that adds spell checking, markup line
 * rendering, key sounds, a context menu built on demand, and Home/End keys that stop at wrapped
 * rows. The constructor creates the spelling settings view model, hooks editor and view events,
 * and swaps four caret-navigation command bindings for the wrap-aware handlers. Spell checking
 * reads the visual lines the view has built, fills one shared segment collection, and hands it to
 * the underline renderer, which draws a wavy line under each segment. The context menu is cleared
 * and rebuilt on every opening from the selection, the word under the mouse, the clipboard and the
 * injected items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Interop;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using ImmerseLib.Model;
using ImmerseLib.ViewModel;
using ImmerseLib.Util;
using System.Windows.Media.TextFormatting;

namespace ImmerseLib.View {
    /// <summary>
    /// Interaction logic for ImmersEditControl.xaml
    /// </summary>
    public partial class ImmersEditControl : System.Windows.Controls.UserControl {
        Model.Spellcheck spellcheck;
        SpellCheckSettingsViewModel spellCheckVM;
        SpellingErrorTextTransformer spellingErrorTransformer;
        SpellingErrorBackgroundRenderer sbr;
        /// <summary>
        /// The one collection of misspelled ranges; spellCheck clears and refills it, and the
        /// underline renderer is given this same instance to draw.
        /// </summary>
        ICSharpCode.AvalonEdit.Document.TextSegmentCollection<ICSharpCode.AvalonEdit.Document.TextSegment> spellingErrors;
        /// <summary>
        /// Line transformer tied to the current DocModel; the DocModel setter swaps it out whenever
        /// a different model is assigned.
        /// </summary>
        MarkupTextTransformer mtf;
        DocumentModel _docModel;

        public ICSharpCode.AvalonEdit.TextEditor TheTextEditor { get { return textEditor; } }

        /// <summary>
        /// Assigning the same instance again does nothing. spellCheck reads DocModel.Notes for
        /// every word, so a model is expected to be set before the view builds lines with spell
        /// checking on.
        /// </summary>
        public DocumentModel DocModel {
            get { return _docModel; }
            set { 
                if (value != _docModel) {
                    _docModel = value;
                    // A new model gets a transformer of its own in place of the old one.
                    if (mtf != null) textEditor.TextArea.TextView.LineTransformers.Remove(mtf);
                    mtf = new MarkupTextTransformer(_docModel);
                    textEditor.TextArea.TextView.LineTransformers.Add(mtf);
                }
            }
        }

        public SpellCheckSettingsViewModel SpellCheckVM { get { return spellCheckVM; } }

        /// <summary>
        /// The key handlers call this without a null check, so a theme is expected to be set before
        /// the user types.
        /// </summary>
        public SoundTheme SoundTheme { get; set; }

        /// <summary>
        /// Holds the key currently held down, so auto-repeated KeyDown events for that key do not
        /// replay its sound; any KeyUp resets it to Key.None.
        /// </summary>
        private Key lastKeyPressed = Key.None;

        /// <summary>
        /// Read each time the context menu opens; its items are appended after the built-in
        /// entries.
        /// </summary>
        public List<MenuItem> InjectedContextMenuItems { get { return injectedMIs; } }

        //This is stored separately b/c AvalonEdit doesn't let it be set in XAML
        List<MenuItem> injectedMIs = new List<MenuItem>();

        /// <summary>
        /// In design mode only the components, the renderers and the segment collection are
        /// created, and no events are hooked. The command-binding replacement below runs in both
        /// modes.
        /// </summary>
        public ImmersEditControl() {
            Logger.Log(LogLevel.Debug, "IEC Construction start");
            InitializeComponent();
            spellingErrorTransformer = new SpellingErrorTextTransformer();
            sbr = new SpellingErrorBackgroundRenderer();
            spellingErrors = new ICSharpCode.AvalonEdit.Document.TextSegmentCollection<ICSharpCode.AvalonEdit.Document.TextSegment>();
            if (!Utils.IsInDesignMode) {
                spellcheck = new Model.Spellcheck();
                spellCheckVM = new ViewModel.SpellCheckSettingsViewModel(spellcheck);
                spellCheckVM.PropertyChanged += this.spellchecker_PropertyChanged;
                spellCheckVM.CustomDict.CollectionChanged += CustomDict_CollectionChanged;

                textEditor.Options.InheritWordWrapIndentation = false;
                
                // The underline renderer is attached only if spell checking starts out on;
                // spellchecker_PropertyChanged attaches and detaches it later.
                if (spellCheckVM.SpellCheckActive)
                    textEditor.TextArea.TextView.BackgroundRenderers.Add(sbr);
                // Rebuilding visual lines, through scrolling, edits or resizing, reruns the spell
                // check over the lines now built.
                textEditor.TextArea.TextView.VisualLinesChanged += visualLinesChange;

                textEditor.TextChanged += TextEditor_OnTextChanged;
                textEditor.PreviewKeyDown += TextEditor_PreviewKeyDown;
                textEditor.PreviewKeyUp += TextEditor_PreviewKeyUp;
                this.Loaded += ImmersEditControl_Loaded;
                this.Unloaded += ImmersEditControl_Unloaded;
            }

            Logger.Log(LogLevel.Debug, "IEC Construction end");

            //Workaround for Home/End move wrapping lines - replace command bindings wholesale
            var commandBindings = textEditor.TextArea.DefaultInputHandler.CaretNavigation.CommandBindings;
            // Single throws unless exactly one binding for the command exists. The default binding
            // is removed before its replacement is added, so only the wrap-aware handler serves
            // the command.
            CommandBinding existingBinding = commandBindings.Single(cb => cb.Command == EditingCommands.MoveToLineEnd);
            commandBindings.Remove(existingBinding);
            commandBindings.Add(new CommandBinding(EditingCommands.MoveToLineEnd, this.MoveToNextLineWrap));

            existingBinding = commandBindings.Single(cb => cb.Command == EditingCommands.SelectToLineEnd);
            commandBindings.Remove(existingBinding);
            commandBindings.Add(new CommandBinding(EditingCommands.SelectToLineEnd, this.SelectToNextLineWrap));

            existingBinding = commandBindings.Single(cb => cb.Command == EditingCommands.MoveToLineStart);
            commandBindings.Remove(existingBinding);
            commandBindings.Add(new CommandBinding(EditingCommands.MoveToLineStart, this.MoveToPrevLineWrap));

            existingBinding = commandBindings.Single(cb => cb.Command == EditingCommands.SelectToLineStart);
            commandBindings.Remove(existingBinding);
            commandBindings.Add(new CommandBinding(EditingCommands.SelectToLineStart, this.SelectToPrevLineWrap));
        }

        /// <summary>
        /// End key: moves the caret to the end of the wrapped row it is on, not the end of the
        /// document line. Example: a 100-character line wrapped into rows starting at visual
        /// columns 0, 40 and 80, with the caret at column 50; the caret's row starts at 40 with
        /// length 40, so posInView is 80 and the caret lands at line offset + 80.
        /// </summary>
        private void MoveToNextLineWrap(object sender, ExecutedRoutedEventArgs e) {
            TextArea textArea = textEditor.TextArea;
            DocumentLine documentLine = textArea.Document.GetLineByNumber(textArea.Caret.Line);
            VisualLine visualLine = textArea.TextView.GetOrConstructVisualLine(documentLine);
            TextViewPosition caretPosition = textArea.Caret.Position;
            // IsAtEndOfLine picks the earlier wrapped row when the column sits exactly on a
            // wrap boundary.
            TextLine caretLine = visualLine.GetTextLine(caretPosition.VisualColumn, caretPosition.IsAtEndOfLine);

            int offsetInLine = visualLine.GetRelativeOffset(caretPosition.VisualColumn);

            var posInView = visualLine.GetTextLineVisualStartColumn(caretLine) + caretLine.Length;

            // The visual column is turned into an offset relative to the first document line the
            // visual line covers, then made absolute by adding that line's offset.
            var tpos = visualLine.GetRelativeOffset(posInView);
            tpos += visualLine.FirstDocumentLine.Offset;

            // IsAtEndOfLine is true, so the caret stays at the end of this row instead of jumping
            // to the start of the next wrapped row.
            textArea.Caret.Position = new TextViewPosition(textArea.Document.GetLocation(tpos), posInView) { IsAtEndOfLine = true };
            // Resetting DesiredXPos makes later up/down moves take their horizontal target from
            // the new caret position.
            textArea.Caret.DesiredXPos = Double.NaN;
        }

        /// <summary>
        /// Records the caret offset, runs the move, then either extends the existing selection or
        /// starts a new one from the old offset to the new caret offset. The move handlers ignore
        /// their sender, so passing textArea is harmless.
        /// </summary>
        void ExtendSelectWithMove(ExecutedRoutedEventHandler moveHandler, object sender, ExecutedRoutedEventArgs e) {
            TextArea textArea = textEditor.TextArea;
            int oldOffset = textArea.Caret.Offset;
            moveHandler(textArea, e);
            textArea.Selection = textArea.Selection.StartSelectionOrSetEndpoint(oldOffset, textArea.Caret.Offset);
            textArea.Caret.BringCaretToView();
        }

        private void SelectToNextLineWrap(object sender, ExecutedRoutedEventArgs e) {
            this.ExtendSelectWithMove(this.MoveToNextLineWrap, sender, e);
        }

        /// <summary>
        /// Home key: moves the caret to the first column of the wrapped row it is on. With rows
        /// starting at 0, 40 and 80 and the caret at column 50, the caret lands at line offset +
        /// 40. With IsAtEndOfLine left false, the position belongs to the start of that row.
        /// </summary>
        private void MoveToPrevLineWrap(object sender, ExecutedRoutedEventArgs e) {
            TextArea textArea = textEditor.TextArea;
            DocumentLine documentLine = textArea.Document.GetLineByNumber(textArea.Caret.Line);
            VisualLine visualLine = textArea.TextView.GetOrConstructVisualLine(documentLine);
            TextViewPosition caretPosition = textArea.Caret.Position;
            TextLine caretLine = visualLine.GetTextLine(caretPosition.VisualColumn, caretPosition.IsAtEndOfLine);

            var posInView = visualLine.GetTextLineVisualStartColumn(caretLine);

            var tpos = visualLine.FirstDocumentLine.Offset + visualLine.GetRelativeOffset(posInView);

            textArea.Caret.Position = new TextViewPosition(textArea.Document.GetLocation(tpos), posInView);
            textArea.Caret.DesiredXPos = Double.NaN;
        }

        private void SelectToPrevLineWrap(object sender, ExecutedRoutedEventArgs e) {
            this.ExtendSelectWithMove(this.MoveToPrevLineWrap, sender, e);
        }

        
        //Hook into key press handler to play proper sounds
        private void TextEditor_PreviewKeyDown(object sender, KeyEventArgs e) {
            Logger.Log(LogLevel.Trace, LogCategory.UserInput, "Keydown: " + e.Key);
            // Only a change of key plays a sound, so holding a key down sounds once. Themes
            // without a release sound are played from TextEditor_OnTextChanged instead.
            if (lastKeyPressed != e.Key) {
                lastKeyPressed = e.Key;
                if (this.SoundTheme.hasRelease())
                    this.SoundTheme.playKeySound(lastKeyPressed);
            }
        }
       
        /// <summary>
        /// Clearing lastKeyPressed lets the next press of the same key play again.
        /// </summary>
        private void TextEditor_PreviewKeyUp(object sender, KeyEventArgs e) {
            this.SoundTheme.playReleaseSound();
            lastKeyPressed = Key.None;
        }
        
        /// <summary>
        /// For themes without a release sound, the key sound follows real text changes, so keys
        /// that change no text stay silent. A change made while no key is held passes Key.None.
        /// </summary>
        private void TextEditor_OnTextChanged(object sender, EventArgs e) {
            if (!this.SoundTheme.hasRelease()) //soundtheme doesn't have a key release sound
                this.SoundTheme.playKeySound(lastKeyPressed);
        }

        /// <summary>
        /// The handler is attached to the static settings instance only while the control is loaded
        /// and detached on Unloaded, so the static event does not keep an unloaded control
        /// referenced.
        /// </summary>
        private void ImmersEditControl_Loaded(object sender, RoutedEventArgs e) {
            AppSettings.instance.SettingsChange += instance_SettingsChange;
            
        }

        private void ImmersEditControl_Unloaded(object sender, RoutedEventArgs e) {
            AppSettings.instance.SettingsChange -= instance_SettingsChange;
        }

        private void instance_SettingsChange(object sender, EventArgs e) {
        }

        /// <summary>
        /// Does nothing while spell checking is off. Removing and re-adding the renderer changes
        /// the view's renderer collection, which makes the view redraw with the new segments;
        /// removing it first keeps it from being listed twice.
        /// </summary>
        private void updateSpellingErrors() {
            if (spellCheckVM.SpellCheckActive) {
                spellCheck();
                textEditor.TextArea.TextView.BackgroundRenderers.Remove(sbr);
                textEditor.TextArea.TextView.BackgroundRenderers.Add(sbr);
            }
        }

        private void CustomDict_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            //when we add/remove words from the custom dict, refresh the spelling errors
            updateSpellingErrors();
        }

        /// <summary>
        /// Turning SpellCheckActive on recomputes errors and attaches the renderer. Turning it off
        /// only detaches the renderer, leaving the old segments in place. A CurrDict change
        /// recomputes, and every other property is ignored. The cast expects the sender to be the
        /// settings view model.
        /// </summary>
        private void spellchecker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName.Equals("SpellCheckActive")) {
                if (((SpellCheckSettingsViewModel)sender).SpellCheckActive)
                    updateSpellingErrors();
                else 
                    textEditor.TextArea.TextView.BackgroundRenderers.Remove(sbr);
            } else if (e.PropertyName.Equals("CurrDict")) {
                updateSpellingErrors();
            }
        }

        void TextBox_ContextMenuClosing(object sender, ContextMenuEventArgs e) {
            // Clearing detaches the injected MenuItem instances, which can belong to only one
            // ItemsControl at a time, so they can be added again at the next opening.
            this.textEditor.ContextMenu.Items.Clear();
        }

        /// <summary>
        /// ts is the word range captured when the menu opened, and the clicked item's Header holds
        /// the suggestion text that replaces it.
        /// </summary>
        void spellingSuggestion_Click(object sender, RoutedEventArgs e, ICSharpCode.AvalonEdit.Document.TextSegment ts) {
            var suggestionItem = sender as MenuItem;
            this.textEditor.Document.Replace(ts, (string)suggestionItem.Header);
        }

        /// <summary>
        /// Builds the menu in this order: Create Note, Cut and Copy when the mouse is over the
        /// selection; otherwise, with spell checking on and a misspelled word under the mouse, its
        /// suggestions followed by Add and Ignore; then Paste if the clipboard holds text; and last
        /// the injected items.
        /// </summary>
        void TextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            this.textEditor.ContextMenu.Items.Clear();
            if (isMousePosInSelection()) {
                var cut = new MenuItem();
                cut.Header = "Cut";
                cut.Command = ApplicationCommands.Cut;
                var copy = new MenuItem();
                copy.Header = "Copy";
                copy.Command = ApplicationCommands.Copy;
                
                var noteFromSel = new MenuItem();
                noteFromSel.Header = "Create Note from Selection";
                noteFromSel.Command = ImmerseEdCommands.CreateNote;

                this.textEditor.ContextMenu.Items.Add(noteFromSel);

                this.textEditor.ContextMenu.Items.Add(cut);
                this.textEditor.ContextMenu.Items.Add(copy);
            }
            else if (spellCheckVM.SpellCheckActive) {
                ICSharpCode.AvalonEdit.Document.TextSegment ts = getWordAtMousePos();
                String word = ts != null ? textEditor.Document.GetText(ts) : String.Empty;
                if(!String.IsNullOrEmpty(word) && !spellcheck.getSpellcheck().Spell(word)) {
                    List<String> suggestions = spellcheck.getSpellcheck().Suggest(word);
                    //need to put extra suggestions into submenu
                    int i = 0;
                    MenuItem moreSuggestions = null;
                    foreach (String s in suggestions) {
                        ++i;
                        var newSuggestion = new MenuItem();
                        newSuggestion.Header = s;
                        newSuggestion.Click += (s1, e1) => spellingSuggestion_Click(s1, e1, ts);
                        // Suggestions 1–4 always go straight into the menu. With 7 suggestions,
                        // the submenu is created at i == 5 and items 5–7 go into it. With exactly
                        // 5, no submenu is made and all five stay top-level.
                        if (i == 5 && suggestions.Count > 5) {
                            moreSuggestions = new MenuItem();
                            moreSuggestions.Header = "More Suggestions";
                            this.textEditor.ContextMenu.Items.Add(moreSuggestions);
                        }
                        if (moreSuggestions != null) {
                            moreSuggestions.Items.Add(newSuggestion);
                        } else {
                            this.textEditor.ContextMenu.Items.Add(newSuggestion);
                        }
                    }
                    var addToCustom = new MenuItem();
                    addToCustom.Header = "Add to Custom Dictionary";
                    // Repeats the steps of updateSpellingErrors without its active check, which
                    // holds here because this branch runs only while spell checking is on. The
                    // word is the one captured when the menu opened.
                    addToCustom.Click += (s, e1) => {
                        spellcheck.addCustomDictWord(word);
                        spellCheck();
                        textEditor.TextArea.TextView.BackgroundRenderers.Remove(sbr);
                        textEditor.TextArea.TextView.BackgroundRenderers.Add(sbr);
                    };
                    this.textEditor.ContextMenu.Items.Add(addToCustom);
                    addToCustom = new MenuItem();
                    addToCustom.Header = "Ignore for this session";
                    addToCustom.Click += (s, e1) => {
                        spellcheck.ignoreWord(word);
                        spellCheck();
                        textEditor.TextArea.TextView.BackgroundRenderers.Remove(sbr);
                        textEditor.TextArea.TextView.BackgroundRenderers.Add(sbr);
                    };
                    this.textEditor.ContextMenu.Items.Add(addToCustom);
                }
            }

            //Show paste as long as there's any text on the clipboard, regardless of whether having mouse over curr selection                
            if (System.Windows.Clipboard.ContainsText()) {
                var paste = new MenuItem();
                paste.Header = "Paste";
                paste.Command = ApplicationCommands.Paste;
                this.textEditor.ContextMenu.Items.Add(paste);
            }

            //Generate list based on InjectedContextMenuItems field; can't just use WPF binding,
            //b/c this is child object not wired into UI tree
            foreach (var item in this.InjectedContextMenuItems)
                this.textEditor.ContextMenu.Items.Add(item);
        }

        /// <summary>
        /// Tests the offset under the mouse against the half-open range [SelectionStart,
        /// SelectionStart + SelectionLength). An empty selection never matches, and a point outside
        /// the text gives false.
        /// </summary>
        private bool isMousePosInSelection() {
            var pos = textEditor.GetPositionFromPoint(Mouse.GetPosition(textEditor));
            if (pos != null) {
                int offset = textEditor.Document.GetOffset(pos.Value.Line, pos.Value.Column);
                if (offset >= textEditor.SelectionStart && offset < (textEditor.SelectionStart + textEditor.SelectionLength))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the note that DocModel.Notes reports at the offset under the mouse, or null when
        /// the mouse is not over text.
        /// </summary>
        private DocumentNote isMousePosOverNote() {
            var pos = textEditor.GetPositionFromPoint(Mouse.GetPosition(textEditor));
            if (pos != null) {
                int offset = textEditor.Document.GetOffset(pos.Value.Line, pos.Value.Column);
                return this.DocModel.Notes.GetNoteFromOffset(offset);
            }
            return null;
        }

        private ICSharpCode.AvalonEdit.Document.TextSegment getWordAtMousePos() {
            var pos = textEditor.GetPositionFromPoint(Mouse.GetPosition(textEditor));
            if (pos != null) 
                return getWordAt(textEditor.Document, textEditor.Document.GetOffset(pos.Value.Line, pos.Value.Column));

            return null;
        }

        /// <summary>
        /// Apostrophes and hyphens may appear inside a word, but the word's first and last
        /// characters must pass isValidBoundaryChar.
        /// </summary>
        private bool isValidWordChar(char c) {
            return Char.IsLetterOrDigit(c) || c == '\'' || c == '-';
        }

        private bool isValidBoundaryChar(char c) {
            return Char.IsLetterOrDigit(c);
        }

        /// <summary>
        /// Returns null when the offset is at TextLength or its character is not a letter or digit.
        /// Example: in "a 'well-known' b" with the offset on 'k', the left scan passes "'well-" and
        /// stops at the space, and the right scan passes "nown'". The end then steps back from the
        /// space past the apostrophe to 'n', the start steps forward past the apostrophe to 'w',
        /// and the result covers "well-known".
        /// </summary>
        private ICSharpCode.AvalonEdit.Document.TextSegment getWordAt(ICSharpCode.AvalonEdit.Document.TextDocument textDocument, int offset) {
            // An offset at TextLength, past the last character, has no character under it.
            if (offset < textDocument.TextLength) {
                char current = textDocument.GetCharAt(offset);
                if (isValidBoundaryChar(current)) {
                    // The scan walks left over word characters, which include apostrophe and
                    // hyphen, until it reaches a non-word character or runs before offset 0.
                    int scanIndex = offset - 1;
                    while (scanIndex >= 0 && isValidWordChar(textDocument.GetCharAt(scanIndex)))
                        scanIndex--;
                    int wordStart = scanIndex + 1;

                    // The same index then scans forward. It ends one past the last word
                    // character, or at TextLength.
                    scanIndex = offset + 1;
                    while (scanIndex < textDocument.TextLength && isValidWordChar(textDocument.GetCharAt(scanIndex)))
                        scanIndex++;

                    int wordEnd = scanIndex;
                    // The end is stepped back over the exclusive end position, and over any
                    // trailing apostrophes or hyphens, until it rests on a letter or digit. This
                    // is always reached because the character at offset is a letter or digit.
                    while (wordEnd == textDocument.TextLength || !isValidBoundaryChar(textDocument.GetCharAt(wordEnd)))
                        wordEnd--;

                    // This stops at or before offset, because the character at offset is a letter
                    // or digit.
                    while (!isValidBoundaryChar(textDocument.GetCharAt(wordStart)))
                        wordStart++;

                    return new ICSharpCode.AvalonEdit.Document.TextSegment() { StartOffset = wordStart, Length = wordEnd - wordStart + 1 };
                }
            }
            return null;
        }

        /// <summary>
        /// Skipped while spell checking is off, so the segments and renderer are left unchanged
        /// then.
        /// </summary>
        private void visualLinesChange(object sender, EventArgs e) {
            if (spellCheckVM.SpellCheckActive)
                spellCheck();
        }

        /// <summary>
        /// Strips leading and trailing apostrophes, underscores and hyphens. Example:
        /// "'_well-known-'" becomes "well-known". A word made only of these characters becomes an
        /// empty string.
        /// </summary>
        private string cleanForSpellcheck(string word) {
            var toRet = word;
            while (toRet.StartsWith("'") || toRet.StartsWith("_") || toRet.StartsWith("-"))
                toRet = toRet.Substring(1);
            while (toRet.EndsWith("_") || toRet.EndsWith("'") || toRet.EndsWith("-"))
                toRet = toRet.Substring(0, toRet.Length - 1);
            return toRet;
        }

        /// <summary>
        /// Leaves the previous errors in place when the view's lines are not valid. Otherwise it
        /// rebuilds the errors from scratch for each visual line, using the text of all document
        /// lines that visual line spans.
        /// </summary>
        private void spellCheck() {
            if (!textEditor.TextArea.TextView.VisualLinesValid) return;
            spellingErrors.Clear();
            
            var visualLines = textEditor.TextArea.TextView.VisualLines;

            var sc = spellcheck.getSpellcheck();
            foreach (var vl in visualLines) {
                var text = textEditor.Document.GetText(vl.FirstDocumentLine.Offset, vl.LastDocumentLine.EndOffset - vl.FirstDocumentLine.Offset);
                int lastIndex = 0;
                // Each listed character becomes a single ASCII apostrophe, one character for one,
                // so positions in text still line up with document offsets.
                text = Regex.Replace(text, @"[\u2018\u2019\u201A\u201B\u2032\u2035]", "'");
                foreach (String word in Utils.WordSeparatorRegex.Split(text).Where(s => !string.IsNullOrEmpty(s))) {
                    var cleanWord = cleanForSpellcheck(word);
                    // The cleaned word is searched for from lastIndex, so repeated words map to
                    // successive positions. If the split yields "'cat'", the match lands on "cat",
                    // and lastIndex later moves past the closing apostrophe of the raw word.
                    int wordIndex = vl.FirstDocumentLine.Offset + text.IndexOf(cleanWord, lastIndex);
                    // Words that fall inside a folded note are never underlined.
                    if (DocModel.Notes.IsOffsetInFoldedNote(wordIndex))
                        continue;

                    if (!sc.Spell(cleanWord)) {
                        // This one literal word is never flagged, whatever the dictionary says.
                        if (cleanWord.Equals("ImmersEd")) continue;
                        var ts = new ICSharpCode.AvalonEdit.Document.TextSegment();
                        ts.StartOffset = wordIndex;
                        // The underline covers the cleaned word, without any leading or trailing
                        // quotes and dashes.
                        ts.Length = cleanWord.Length;
                        this.spellingErrors.Add(ts);
                    }
                    lastIndex = text.IndexOf(word, lastIndex) + word.Length;
                }
            }
            // Hands the renderer the same collection instance each time; the new contents show on
            // the next redraw.
            sbr.ErrorSegments = spellingErrors;
        }
    }

    /// <summary>
    /// Draws a red zigzag along the bottom edge of every rectangle that each error segment covers
    /// on screen, on the Selection layer.
    /// </summary>
    class SpellingErrorBackgroundRenderer : IBackgroundRenderer
    {
        public ICSharpCode.AvalonEdit.Document.TextSegmentCollection<ICSharpCode.AvalonEdit.Document.TextSegment> ErrorSegments { get; set; }

        /// <summary>
        /// Makes points spaced offset apart in x, alternating between the baseline and offset above
        /// it. With offset 2.5 and a start at (10, 20): (10, 20), (12.5, 17.5), (15, 20), (17.5,
        /// 17.5) and so on.
        /// </summary>
        private IEnumerable<Point> CreatePoints(Point start, Point end, double offset, int count)
        {
            for( int i = 0; i < count; ++i )
                yield return new Point(start.X + i * offset, start.Y - ((i + 1) % 2 == 0 ? offset : 0));
        }

        public void Draw(ICSharpCode.AvalonEdit.Rendering.TextView textView, DrawingContext drawingContext)
        {
            foreach (var seg in ErrorSegments)
            {
                foreach (Rect r in ICSharpCode.AvalonEdit.Rendering.BackgroundGeometryBuilder.GetRectsForSegment(textView, seg))
                {
                    var start = r.BottomLeft;
                    var end = r.BottomRight;

                    Pen usedPen = new Pen(new SolidColorBrush(Colors.Red), 1);
                    usedPen.Freeze(); //apparently optimization?

                    //this snippet makes wavy square again, but does so entirely within WPF
                    double offset = 2.5;
                    // One point per 2.5 pixels plus one, with a minimum of four. A 20-pixel
                    // rectangle gives 9 points spanning exactly 0–20. A 3-pixel one gives 2,
                    // raised to 4, so the zigzag runs 7.5 pixels and past the rectangle's right
                    // edge.
                    int count = Math.Max((int)((end.X - start.X) / offset) + 1, 4);
                    StreamGeometry geometry = new StreamGeometry();
                    using (StreamGeometryContext ctx = geometry.Open())
                    {
                        // The figure is open and unfilled, so only the stroked zigzag shows and
                        // the transparent brush in DrawGeometry adds nothing.
                        ctx.BeginFigure(start, false /* is filled */, false /* is closed */);
                        ctx.PolyLineTo(CreatePoints(start, end, offset, count).ToArray(), true /* is stroked */, false /* is smooth join */);
                    }
                    geometry.Freeze(); //optimization - make WPF stop monitoring this thing for changes
                    drawingContext.DrawGeometry(Brushes.Transparent, usedPen, geometry);
                }
            }
        }

        public KnownLayer Layer
        {
            get { return KnownLayer.Selection; }
        }
    }

    //Draw rounded rects around found search terms
    public class FindBackgroundRenderer : IBackgroundRenderer {
        public ICSharpCode.AvalonEdit.Document.TextSegmentCollection<ICSharpCode.AvalonEdit.Document.TextSegment> FoundSegments { get; set; }

        public void Draw(ICSharpCode.AvalonEdit.Rendering.TextView textView, DrawingContext drawingContext) {
            foreach (var seg in FoundSegments) {
                foreach (Rect r in ICSharpCode.AvalonEdit.Rendering.BackgroundGeometryBuilder.GetRectsForSegment(textView, seg)) {
                    var highPen = new Pen(VisualThemeViewModel.Instance.PageContrastHighBrush, 1);
                    drawingContext.DrawRoundedRectangle(VisualThemeViewModel.Instance.PageContrastLowBrush, highPen, r, 3, 3);
                }
            }
        }

        public KnownLayer Layer {
            get { return KnownLayer.Selection; }
        }
    }
}
