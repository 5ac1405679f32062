using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace ImmerseLib.Model
{
    /// <summary>
    /// Finds text in one TextDocument. Search position, last match offset and matched text belong
    /// to this Finder.
    /// </summary>
    public class Finder
    {
        private TextDocument document;

        public delegate void FindUpdateEventHandler(object sender, RoutedEventArgs e);
        public event FindUpdateEventHandler FindUpdate;

        public bool MatchWholeWords { get; set; }
        public bool MatchCase { get; set; }
        public string FindString { get; set; }

        public bool LastFindSuccessful { get; set; }

        public ICSharpCode.AvalonEdit.Document.TextSegmentCollection<TextSegment> foundSegments = 
            new TextSegmentCollection<TextSegment>();

        public Finder(TextDocument document)
        {
            this.document = document;
            // Starting at 0 lets the first findNext search from the top of the document; -1 would
            // make doFind refuse to search.
            findStart = 0;
        }

        protected virtual void OnFindUpdate(RoutedEventArgs e)
        {
            FindUpdate(this, e);
        }

        string foundText = null;
        int foundOffset = -1;
        int findStart = -1;

        /**
         * Preform the specified text replacement - ONLY if the current search result matches other replacement input.
         * If it does not, we just perform a search with the new string - 
         * * one click of the replace button should never perform a find and a replace at the same time.
         * */
        public bool doReplace(bool sendUpdate, string replaceText)
        {
            // A non-empty foundText that still matches FindString, and still stands at foundOffset
            // in the document, is what gets replaced.
            if(!string.IsNullOrEmpty(foundText) && string.Equals(foundText, FindString, MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase)
                && foundOffset + foundText.Length <= document.TextLength && document.GetText(foundOffset, foundText.Length) == foundText) {
                // we have selected text to replace, so replace it!
                document.Replace(foundOffset, foundText.Length, replaceText);
                findStart = foundOffset + replaceText.Length;
                // Searches again for the replaced text, not replaceText, moving on to the next
                // occurrence after the replacement.
                doFind(sendUpdate, foundText, false);
                return true;
            }

            // With no current match, this click only finds; no text is changed.
            doFind(sendUpdate, FindString, false);
            return false;
        }

        public bool hasActiveFind()
        {
            return !string.IsNullOrEmpty(FindString);
        }

        public void findPrev(int startIndex)
        {
            if(!string.IsNullOrEmpty(FindString)) {
                findPrev(FindString, startIndex);
            }
        }

        public void findPrev(string toFind, int startIndex)
        {
            // Steps back one so the match that ends at the caret is not found again. A start of 0
            // or 1 wraps to the end of the text, e.g. startIndex 1 with a 50-char document gives
            // 50.
            findStart = startIndex-1 <= 0 ? document.TextLength : startIndex - 1;
            doFind(true, toFind, true);
        }

        public void findNext(int startIndex)
        {
            if(!string.IsNullOrEmpty(FindString)) {
                findNext(FindString, startIndex);
            }
        }

        public void findNext(string toFind, int startIndex)
        {
            findStart = startIndex;
            doFind(true, toFind, false);
        }

        Regex getFindRegex(string toFind, bool backwards)
        {
            // CultureInvariant is always set; IgnoreCase is added only when MatchCase is off.
            RegexOptions options = MatchCase ? RegexOptions.CultureInvariant : RegexOptions.CultureInvariant | RegexOptions.IgnoreCase;
            // RightToLeft makes Match scan leftwards from the start position, which is how
            // backward search works.
            options = backwards ? options | RegexOptions.RightToLeft : options;

            // Escape the find string as it might contain escape-worthy characters that we may miss out on otherwise
            if(MatchWholeWords) {
                // No word character may stand just before or after the match; the neighbours are not consumed.
                toFind = @"(?<!\w)" + Regex.Escape(toFind.Trim()) + @"(?!\w)";
            }else {
                // Escaping makes the search literal, so "a.b" matches only those three characters.
                toFind = Regex.Escape(toFind);
            }

            // A new Regex is built on every call, so option changes take effect on the next
            // search.
            return new Regex(toFind, options);
        }

        private int find(string toFind, int startPos, bool backwards)
        {
            Regex findRegex = getFindRegex(toFind, backwards);
            // For a RightToLeft regex the start position is where the leftward scan begins.
            Match matchOpportunity = findRegex.Match(document.Text, startPos);

            if(matchOpportunity.Success) {
                // The match begins exactly at the found text.
                return matchOpportunity.Index;
            }else { 
                // the search string was not found. Determine if we should search again (wrap around doc) or bail out
                if(backwards && startPos != document.TextLength) {
                    // search again from the end
                    return find(toFind, document.TextLength, backwards);
                }else if (!backwards && startPos != 0) {
                    // search again from the start
                    return find(toFind, 0, backwards);
                }else {
                    // we wrapped around the document and did not find anything - return failure
                    return -1;
                }
            }
        }

        /* Do a search for a string, searching in the specified direction.
         * Return true if the search was successful.
         * Always sets foundOffset to the result of the search, (-1 if nothing was found) and the global
         * foundText variable whether or not we are searching backwards or not.
         *
         * If sendUpdate is true, the FindUpdate event will be fired, allowing the FinderWidget to update its display.
         * If toFind is null or empty, nothing is found, and false is returned.
         *
         * If backwards is true, the search will take place backwards from the last offset till now.
         * */
        public bool doFind(bool sendUpdate, string toFind, bool backwards)
        {
            // we are beginning a new search - so we will clear the previous segments.
            foundSegments.Clear();
            foundText = null;

            // Confirm there is text to look for, and we haven't reached the end already
            if(string.IsNullOrEmpty(toFind) || findStart == -1) {
                return LastFindSuccessful = false;
            }

            FindString = toFind;

            foundOffset = find(toFind, findStart, backwards);

            if(foundOffset == -1) {
                return LastFindSuccessful = false;
            }

            // The next forward search starts just past this match, e.g. a 3-char match at 10 gives
            // 13.
            findStart = foundOffset + toFind.Length;

            // save the found text
            foundText = document.GetText(foundOffset, toFind.Length);

            // save the found text as a segment
            TextSegment newSegment = new TextSegment();
            newSegment.StartOffset = foundOffset;
            newSegment.Length = toFind.Length;

            foundSegments.Add(newSegment);

            if(sendUpdate) {
                OnFindUpdate(new RoutedEventArgs());
            }

            return LastFindSuccessful = true;
        }

        /* Perform a general find/replace for all of the specified text.
         * The replaceText may contain $n formatting that the the Regex.Replace
         * method can interpret.
         * Returns: The number of strings that were replaced
         * */
        public int replaceAll(string findText, string replaceText)
        {
            // Reset the search offset
            findStart = 0;

            // Create the text matcher using the current options
            Regex findRegex = getFindRegex(findText, false);

            // count how many matches succeeded so we can return that info
            int matches = findRegex.Matches(document.Text).Count;

            // Using Regex.Replace, perform all available replacements in one replace call
            document.Text = findRegex.Replace(document.Text, replaceText);

            // The count comes from a separate Matches pass before the replace, using the same
            // regex and text.
            return matches;
        }

    }
}
