/*
 * Presents a document's notes as row view models for the notes panel. The list is rebuilt from
 * scratch when the document is replaced or when its notes collection reports a "Notes" change.
 * Each row forwards its own note's label, text and line changes under its own property names.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ImmerseLib.Model;

namespace ImmerseLib.ViewModel
{
    /// <summary>
    /// The notes of a document as rows, kept current when the notes are rescanned and when the
    /// document is replaced.
    /// </summary>
    public class DocumentNotesViewModel : ViewModelBase
    {
        private DocumentModel _docModel;
        private DocumentNotes _notes;
        /// <summary>
        /// The same collection object lasts for the view model's whole life and is only cleared and
        /// refilled, so a view bound to Notes stays bound across rebuilds.
        /// </summary>
        private ObservableCollection<DocumentNoteViewModel> _noteRows = new ObservableCollection<DocumentNoteViewModel>();

        public ObservableCollection<DocumentNoteViewModel> Notes
        {
            get { return _noteRows; }
        }

        public DocumentNotesViewModel(DocumentModel docModel)
        {
            _docModel = docModel;
            _docModel.DocumentChange += docModel_DocumentChange;
            watchNotes();
        }

        private void docModel_DocumentChange(object sender, System.EventArgs e)
        {
            watchNotes();
        }

        /// <summary>
        /// Follows the notes of the current document, which are replaced with the document.
        /// </summary>
        private void watchNotes()
        {
            if (_notes != null)
            {
                // The old notes are unhooked first, so the notes of a replaced document can no
                // longer rebuild the rows.
                _notes.PropertyChanged -= notes_PropertyChanged;
            }
            _notes = _docModel.Notes;
            _notes.PropertyChanged += notes_PropertyChanged;
            updateRows();
        }

        private void notes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Notes"))
            {
                updateRows();
            }
        }

        private void updateRows()
        {
            _noteRows.Clear();
            // Rows are created in the order the notes collection lists them.
            foreach (DocumentNote note in _notes.Notes)
            {
                _noteRows.Add(new DocumentNoteViewModel(note));
            }
        }
    }

    /// <summary>
    /// One note as a row: where it starts, its line, its label and its text.
    /// </summary>
    public class DocumentNoteViewModel : ViewModelBase
    {
        private DocumentNote _note;

        public DocumentNoteViewModel(DocumentNote note)
        {
            _note = note;
            _note.PropertyChanged += note_PropertyChanged;
        }

        /// <summary>
        /// No change is forwarded for the offset, so a row shows a new offset only after the rows
        /// are rebuilt.
        /// </summary>
        public int Offset
        {
            get { return _note.StartOffset; }
        }

        public int Line
        {
            get { return _note.Line; }
        }

        public string Label
        {
            get { return _note.NoteLabel; }
        }

        public string Text
        {
            get { return _note.NoteText; }
        }

        private void note_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The note's NoteLabel, NoteText and Line changes are renamed to the row's Label, Text
            // and Line; any other property is ignored.
            if (e.PropertyName.Equals("NoteLabel"))
            {
                OnNotifyPropertyChanged("Label");
            }
            else if (e.PropertyName.Equals("NoteText"))
            {
                OnNotifyPropertyChanged("Text");
            }
            else if (e.PropertyName.Equals("Line"))
            {
                OnNotifyPropertyChanged("Line");
            }
        }
    }
}
