using System.Collections.ObjectModel;
using ImmerseLib.Model;

namespace ImmerseLib.ViewModel
{
    /// <summary>
    /// The spell check settings: whether checking is on, the language dictionary, and the custom
    /// words. SpellCheckActive and CurrDict notify only on a real change, since the editor adds or
    /// removes its error renderer and redraws on their notices.
    /// </summary>
    public class SpellCheckSettingsViewModel : SettingsViewModelBase
    {
        private Spellcheck _spellcheck;
        private bool _spellCheckActive;
        private string _currDict;

        public SpellCheckSettingsViewModel(Spellcheck spellcheck)
        {
            _spellcheck = spellcheck;
            ResetChanges();
        }

        public bool SpellCheckActive
        {
            get { return _spellCheckActive; }
            set
            {
                if (value != _spellCheckActive)
                {
                    _spellCheckActive = value;
                    OnNotifyPropertyChanged("SpellCheckActive");
                }
            }
        }

        public string CurrDict
        {
            get { return _currDict; }
            set
            {
                if (value != _currDict)
                {
                    _currDict = value;
                    OnNotifyPropertyChanged("CurrDict");
                }
            }
        }

        public ObservableCollection<string> LangDicts
        {
            get { return _spellcheck.LangDicts; }
        }

        /// <summary>
        /// The live list of custom words; adding or removing one changes it at once.
        /// </summary>
        public ObservableCollection<string> CustomDict
        {
            get { return _spellcheck.CustomDict; }
        }

        public void removeCustomDictWord(string word)
        {
            _spellcheck.deleteCustomDictWord(word);
        }

        public override void ResetChanges()
        {
            SpellCheckActive = _spellcheck.SpellCheckActive;
            CurrDict = _spellcheck.CurrDict;
        }

        /// <summary>
        /// A newly chosen dictionary is loaded here, and its notice raised again so the editor
        /// checks the text with it.
        /// </summary>
        public override void SaveChanges()
        {
            _spellcheck.SpellCheckActive = SpellCheckActive;
            if (!string.IsNullOrEmpty(CurrDict) && CurrDict != _spellcheck.CurrDict)
            {
                _spellcheck.loadLanguageDict(CurrDict);
                OnNotifyPropertyChanged("CurrDict");
            }
        }
    }
}
