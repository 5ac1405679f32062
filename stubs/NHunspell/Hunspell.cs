// Stand-in for NHunspell's Hunspell: spell checking handed on to WeCantSpell.Hunspell.
using System;
using System.Collections.Generic;
using System.Linq;
using WeCantSpell.Hunspell;

namespace NHunspell
{
    public class Hunspell : IDisposable
    {
        private WordList wordList;

        public Hunspell(string affFile, string dicFile)
        {
            wordList = WordList.CreateFromFiles(dicFile, affFile);
        }

        public bool Spell(string word)
        {
            return wordList.Check(word);
        }

        public List<string> Suggest(string word)
        {
            return wordList.Suggest(word).ToList();
        }

        /// <summary>Adds a word to this instance only; nothing is written to the files.</summary>
        public bool Add(string word)
        {
            return wordList.Add(word);
        }

        public void Dispose()
        {
            wordList = null;
        }
    }
}
