/*
 * Checks Finder.replaceAll on a TextDocument: it returns the number of matches and rewrites the
 * text, with MatchWholeWords and MatchCase narrowing what counts as a match.
 */
using ICSharpCode.AvalonEdit.Document;
using ImmerseLib.Model;
using Xunit;

namespace ImmerseLib.Tests
{
    public class FinderTests
    {
        [Fact]
        public void ReplaceAllCountsAndReplacesEveryMatch()
        {
            TextDocument document = new TextDocument("A cat, the Cat and concatenate.");
            Finder finder = new Finder(document);

            // With the default settings, case is ignored and matches inside words count, so "cat",
            // "Cat" and "concatenate" give 3.
            Assert.Equal(3, finder.replaceAll("cat", "dog"));
            Assert.Equal("A dog, the dog and condogenate.", document.Text);
        }

        [Fact]
        public void WholeWordsAndMatchCaseNarrowTheMatches()
        {
            TextDocument document = new TextDocument("cat.\ncat and Cat in concat, cat");
            Finder finder = new Finder(document) { MatchWholeWords = true, MatchCase = true };

            // "Cat" fails the case check and "concat" fails the whole-word check, leaving the
            // three lower-case "cat" words.
            Assert.Equal(3, finder.replaceAll("cat", "dog"));
            Assert.Equal("dog.\ndog and Cat in concat, dog", document.Text);
        }
    }
}
