/*
 * Mirrors a DocumentModel's state into properties the interface binds to. The constructor
 * subscribes to the model's PropertyChanged event. The handler copies the edited flag, the word
 * and paragraph counts and the file name from the sender into the matching properties, and each
 * setter raises its own notification, even when the value is unchanged.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls;
using ImmerseLib.Model;

namespace ImmerseLib.ViewModel
{
    public class DocumentViewModel : ViewModelBase
    {
        private bool edited = false;
        private int wordCount;
        private int _paragraphCount;

        /// <summary>
        /// Gets or sets the document edited flag.
        /// </summary>
        /// <value><c>true</c> if the document is edited; otherwise, <c>false</c>.</value>
        public bool Edited
        {
            get { return edited; }
            set
            {
                edited = value;
                OnNotifyPropertyChanged("Edited");
            }
        }

        public int WordCount
        {
            get { return wordCount; }
            set
            {
                wordCount = value;
                OnNotifyPropertyChanged("WordCount");
            }
        }
        public int ParagraphCount
        {
            get { return _paragraphCount; }
            set
            {
                _paragraphCount = value;
                OnNotifyPropertyChanged("ParagraphCount");
            }
        }

        private string _displayFileName = string.Empty;
        /// <summary>
        /// Stores a window-style title rather than the raw name: null or empty gives "ImmersEd",
        /// and "notes.rtf" gives "ImmersEd - notes.rtf". The getter returns the decorated text, so
        /// assigning it back would add the prefix again.
        /// </summary>
        public string DisplayFileName {get {return _displayFileName;}

            set{
                if (string.IsNullOrEmpty(value))
                {
                    _displayFileName = "ImmersEd";
                }
                else
                {
                    _displayFileName = "ImmersEd - " + value;
                }
                OnNotifyPropertyChanged("DisplayFileName");
            }
        }

        /// <summary>
        /// No reference to the model is kept, because values are read from the sender on each
        /// notification. Until the model raises a change, the properties keep false, 0 and an empty
        /// title.
        /// </summary>
        public DocumentViewModel(DocumentModel docModel)
        {
            docModel.PropertyChanged += docModel_PropertyChanged;
        }

        private void docModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DocEdited"))
            {
                Edited = ((DocumentModel)sender).DocEdited;
            }
            else if(e.PropertyName.Equals("WordCount"))
            {
                WordCount = ((DocumentModel)sender).WordCount;
            }
            else if (e.PropertyName.Equals("ParagraphCount"))
            {
                ParagraphCount = ((DocumentModel)sender).ParagraphCount;
            }
            else if (e.PropertyName.Equals("CurrFileName"))
            {
                // Only the name part of the path is shown, so docs\notes.rtf becomes notes.rtf.
                DisplayFileName = Path.GetFileName(((DocumentModel)sender).CurrFileName);
            }
        }
    }
}
