/*
 * Keeps one shared Hunspell instance, built on first use from the dictionary name in the
 * "spellDict" setting and then given every word from the personal word list file. Adding a word
 * updates the live instance, appends it to that file and adds it to the observable list. Deleting
 * a word rewrites the file from the list and drops the instance, so the next getSpellcheck call
 * rebuilds it without that word. Language names come from pairing .dic and .aff files in the
 * install and user folders. The Hunspell field is static and shared by all instances, while
 * CurrDict and both lists belong to each instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NHunspell;
using ImmerseLib.Util;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ImmerseLib.Model
{
    public class Spellcheck : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until a dictionary is loaded, and set back to null after a deletion; getSpellcheck
        /// rebuilds it when needed.
        /// </summary>
        private static Hunspell spellcheck;

        private static string installdictDir = AppFolders.Instance.InstallDictDirectory;
        private static string userdictDir = AppFolders.Instance.UserDictDirectory;
        /// <summary>
        /// Plain text with one word per line, read by getCustomDictWords, appended by
        /// addCustomDictWord and fully rewritten by deleteCustomDictWord.
        /// </summary>
        private static string customDictFile = Path.Combine(userdictDir, "custom.dic");

        public static string defaultDict = "en_US";

        public bool SpellCheckActive
        {
            get
            {
                return AppSettings.instance.getBool("spellCheck");
            }
            set
            {
                AppSettings.instance.setValue("spellCheck", value);
                OnNotifyPropertyChanged("SpellCheckActive");
            }
        }


        private string _currDict;
        public string CurrDict
        {
            get { return _currDict; }
            // Also stores the name in the "spellDict" setting, which getSpellcheck reads when it
            // rebuilds the instance; no change notification is raised.
            private set {
                _currDict = value;
                AppSettings.instance.setValue("spellDict", value);
            }
        }

    
        private ObservableCollection<string> _custDict;
        private ObservableCollection<string> _langDicts;

        public ObservableCollection<string> CustomDict {
            get {
                // The file is read only on first access; later edits keep the list and the file in
                // step through Add and Remove.
                if (_custDict == null) {
                    _custDict =
                        new ObservableCollection<string>(getCustomDictWords());
                }
                return _custDict;
            }
            private set {
                _custDict = value;
                OnNotifyPropertyChanged("CustomDict");
            }
        }

        public ObservableCollection<string> LangDicts {
            get {
                if (_langDicts == null) {
                    _langDicts =
                        new ObservableCollection<string>(getAvailableLanguageDictionaries());
                }
                return _langDicts;
            }
            private set {
                _langDicts = value;
                OnNotifyPropertyChanged("LangDict");
            }
        }
        
        public Spellcheck() {
            // The user folder must exist before custom.dic is written or the folder is scanned for
            // dictionaries.
            Directory.CreateDirectory(userdictDir);
            CurrDict = AppSettings.instance.getString("spellDict");
           
        }

        /// <summary>
        /// If nothing is loaded and the setting is null or empty, nothing is built and the result
        /// is null.
        /// </summary>
        internal Hunspell getSpellcheck() {
            if (spellcheck == null) {
                string currentDictionary =
                    AppSettings.instance.getSetting("spellDict");
                if (!string.IsNullOrEmpty(currentDictionary)) {
                    loadLanguageDict(currentDictionary);
                }
            }
            return spellcheck;
        }

        public void ignoreWord(string word) {
            // The word is added only to the live instance, so it is gone once the instance is
            // rebuilt, because a rebuild re-adds only the file's words.
            getSpellcheck().Add(word);
        }

        public void addCustomDictWord(string word) {
            getSpellcheck().Add(word);
            // The list is read before the file gains the word, so it is not listed twice.
            ObservableCollection<string> customDict = CustomDict;
            StreamWriter outfile =
                new StreamWriter(customDictFile, true);
            outfile.WriteLine(word);
            outfile.Close();
            customDict.Add(word);
        }


        public void deleteCustomDictWord(string word) {
            // Added words are not removed from the live instance here, so it is disposed and
            // rebuilt later from the setting and the rewritten file.
            if (spellcheck != null) spellcheck.Dispose();
            spellcheck = null;
            StreamWriter outfile =
                new StreamWriter(customDictFile, false);
            // With duplicates, every matching line is left out of the file, but Remove below drops
            // only the first match from the list.
            foreach (string fileword in CustomDict) {
                if (!fileword.Equals(word)) {
                    outfile.WriteLine(fileword);
                }
            }
            outfile.Close();
            CustomDict.Remove(word);
        }

        private string[] getCustomDictWords() {
            if (File.Exists(customDictFile)) {
                StreamReader infile = new StreamReader(customDictFile);
                string line = "";
                List<string> words = new List<string>();
                // ReadLine returns null at end of file; blank lines are kept as empty words.
                while (line != null) {
                    line = infile.ReadLine();
                    if (line != null) {
                        words.Add(line);
                    }
                }
                infile.Close();
                return words.ToArray<string>();
            }
            return new string[0];
        }

        private void addCustomDict() {
            string[] words = getCustomDictWords();
            foreach (string word in words) {
                getSpellcheck().Add(word);
            }
        }

        internal void loadCustomDict(string dictName) {
        }

        internal List<string> getAvailableCustomDictionaries() {
            List<string> items = new List<string>();
            return items;
        }

        internal void loadLanguageDict(string dictName) {
            // Only the .dic file decides which folder is used, and the .aff file is taken from
            // that same folder.
            string userdct = Path.Combine(userdictDir, dictName + ".dic");

            if (File.Exists(userdct)) {
                spellcheck = new Hunspell(
                        string.Format("{0}/{1}.aff", userdictDir, dictName),
                        string.Format("{0}/{1}.dic", userdictDir, dictName));
            } else {
                spellcheck = new Hunspell(
                                      string.Format("{0}/{1}.aff", installdictDir, dictName),
                                      string.Format("{0}/{1}.dic", installdictDir, dictName));
            }
            // A fresh instance holds only the language words, so the personal words are added
            // again here; getSpellcheck returns the field set just above.
            addCustomDict();

            CurrDict = dictName;
        }

        internal IEnumerable<string> getAvailableLanguageDictionaries() {
            // The cast holds because the overload below returns a List. A name found in both
            // folders is listed twice.
            List<string> items = (List<string>)getAvailableLanguageDictionaries(installdictDir);
            items.AddRange(getAvailableLanguageDictionaries(userdictDir));
            items.Sort();
            return items;
        }
        
        private IEnumerable<string> getAvailableLanguageDictionaries(string path) {
            DirectoryInfo dicinfo = new DirectoryInfo(path);
            FileInfo[] dfiles = dicinfo.GetFiles("*.dic");
            FileInfo[] afiles = dicinfo.GetFiles("*.aff");
            List<string> items = new List<string>();

            // Drops the four-character extension, so "en_US.dic" becomes "en_US".
            IEnumerable<string> d = dfiles.Select(file => file.Name.Substring(0, file.Name.Length - 4));
            IEnumerable<string> a = afiles.Select(file => file.Name.Substring(0, file.Name.Length - 4));

            // A name is listed only when both files exist, so a de_DE.dic without a de_DE.aff is
            // skipped.
            foreach (string filename in d) {
                if (a.Contains(filename)) {
                    items.Add(filename);
                }
            }

            return items;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnNotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Reads _langDicts directly, so LangDicts must have been read first. Returns the position
        /// of CurrDict, or -1 if it is not listed.
        /// </summary>
        internal int getActiveDictIndex() {
            int index = 0;
            foreach (string item in _langDicts) {
                if (item.Equals(CurrDict)) {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
