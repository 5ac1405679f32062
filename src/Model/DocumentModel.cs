/*
 * Wraps an AvalonEdit editor's document as a bindable model: it follows whichever TextDocument the
 * editor holds, keeps running word and paragraph counts, tracks the unsaved-changes flag, and
 * loads and saves plain text or RTF files. Loading builds a fresh TextDocument and assigns it to
 * the editor. The editor's DocumentChanged event then drives a full recount, a new DocumentNotes
 * with its folding manager, and a subscription to the new document's Changed event. After that,
 * each edit updates the counts from the edit's offset and its inserted and removed text, without
 * rescanning the whole document.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ImmerseLib.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace ImmerseLib.Model
{
	public class DocumentModel : BaseModel
	{
		/// <summary>
		/// Set by the constructor to the most recently created model, so other code can reach it
		/// without holding a reference.
		/// </summary>
		public static DocumentModel Instance;

		#region Event Handling

		/// <summary>
		/// This event occurs when the document is about to be replaced with another 
		/// (e.g. when a file is being loaded etc.). At this point the document still 
		/// contains the old content.
		/// </summary>
		public event DocumentChangePreviewEventHandler DocumentChangePreview;
		/// <summary>
		/// This event occurs when the document is replaced with another 
		/// (e.g. when a file is being loaded etc). At this point the new content 
		/// has been assigned
		/// </summary>
		public event DocumentChangeEventHandler DocumentChange;
		/// <summary>
		/// This event occurs when the content of the document changes.
		/// </summary>
		public event DocumentContentChangeEventHandler DocumentContentChange;

		protected void OnDocumentChangePreview(EventArgs e)
		{
			if (DocumentChangePreview != null)
				DocumentChangePreview(this, e);
		}

		protected void OnDocumentChange(EventArgs e)
		{
			if (DocumentChange != null)
				DocumentChange(this, e);
		}

		protected void OnDocumentContentChange(DocumentChangeEventArgs e)
		{
			if (DocumentContentChange != null)
				DocumentContentChange(this, e);
		}

		#endregion

		#region Members

		/// <summary>
		/// Empty means no file is associated with the text, as after NewDocument; AutoSaveFileName
		/// then returns empty as well.
		/// </summary>
		private string _currFileName = String.Empty;
		TextEditor _te;
		TextDocument _doc;
		bool _docEdited;
		/// <summary>
		/// Reused by every timed count; each one restarts it, so it only holds the latest
		/// measurement.
		/// </summary>
		Stopwatch sw = new Stopwatch();
		static readonly Encoding defaultEncoding = Encoding.UTF8;
		/// <summary>
		/// Chosen when a file is loaded and reused by saveDocument for non-RTF files, so text is
		/// written back in the encoding it was read in; NewDocument resets it to UTF-8.
		/// </summary>
		Encoding fileEncoding = defaultEncoding;
		int _wordCount;
		int _paragraphCount;
		DocumentNotes _documentNotes;

		//regular expression for finding the last character of a word if it has ".", "," etc immediately following
		Regex nonSepEndRegex = new Regex(@"^'$|^-$|[^\w]+'$|[^\w]+-$|[^\w'-]+$", RegexOptions.Compiled);

		//regular expression for finding the first character of a word if it has " " , "'" etc immediately preceding
		Regex nonSepStartRegex = new Regex(@"^'$|^-$|^'[^\w]+|^-[^\w]+|^[^\w'-]+", RegexOptions.Compiled);

		/// <summary>
		/// A paragraph break is a run of line-break characters, optional whitespace, then more
		/// line-break characters, so "a\n\nb" splits into two paragraphs while "a\nb" stays one; a
		/// lone "\r\n" pair also matches, since "\r" and "\n" fill the two runs.
		/// </summary>
		static Regex ParagraphSeparatorRegex = new Regex(@"[\n\r]+[\s]*[\n\r]+", RegexOptions.Compiled);
		/// <summary>
		/// Matches text that ends in line breaks plus optional whitespace; getParagraphDiff uses it
		/// to learn whether the text before an edit already ends a paragraph.
		/// </summary>
		static Regex NonParaEndRegex = new Regex(@"[\n\r]+\s*$", RegexOptions.Compiled);
		/// <summary>
		/// Counterpart of NonParaEndRegex, applied to the text that follows an edit.
		/// </summary>
		static Regex NonParaStartRegex = new Regex(@"^\s*[\n\r]+", RegexOptions.Compiled);

		/// <summary>
		/// Apostrophe and hyphen: between letters they keep a word whole, so a single one typed
		/// inside a word does not split it in getWordDiff.
		/// </summary>
		char[] joinchars = { '\'', '-' };

		#endregion

		#region Properties

		public Encoding FileEncoding
		{
			get { return fileEncoding; }
			set { fileEncoding = value; }
		}

		public TextDocument Document
		{
			get { return _doc; }
			private set 
			{ 
				_doc = value;
				OnNotifyPropertyChanged("Document");
			}
		}

		public bool HasActiveDocument
		{
			// Derived from the word count, so an empty or all-whitespace document counts as having
			// no active document.
			get { return WordCount > 0; }
		}

		public bool DocEdited
		{
			get { return _docEdited; }
			set
			{
				// Raises PropertyChanged only on a real transition, since every edit sets this to
				// true again.
				if (value != _docEdited)
				{
					_docEdited = value;
					OnNotifyPropertyChanged("DocEdited");
				}
			}
		}

		public string AutoSaveFileName
		{
			get 
			{ 
				if(String.IsNullOrEmpty(CurrFileName))
					return String.Empty;
				// Sits next to the file with ".autosave" before the extension, e.g.
				// "C:\docs\story.txt" gives "C:\docs\story.autosave.txt".
				return Path.Combine(Path.GetDirectoryName(CurrFileName), Path.GetFileNameWithoutExtension(CurrFileName) + ".autosave" + Path.GetExtension(CurrFileName));
			}
		}

		public string CurrFileName
		{
			get { return _currFileName; }
			set 
			{ 
				_currFileName = value;
				OnNotifyPropertyChanged("CurrFileName");
			}
		}

		public int WordCount
		{
			get { return _wordCount; }
			set
			{
				if (value != _wordCount)
				{
					_wordCount = value;
					OnNotifyPropertyChanged("WordCount");
				}
			}
		}

		public int ParagraphCount
		{
			get { return _paragraphCount; }
			set
			{
				if (value != _paragraphCount)
				{
					_paragraphCount = value;
					OnNotifyPropertyChanged("ParagraphCount");
				}
			}
		}

		public DocumentNotes Notes
		{
			get { return _documentNotes; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Subscribes to the editor's document swaps first, then adopts any document it already
		/// has; a document present at this point gets no initial count, only later swaps run a full
		/// recount.
		/// </summary>
		public DocumentModel(TextEditor te)
		{
			_te = te;
			_te.DocumentChanged += new EventHandler(_te_DocumentChanged);
			
			if (_te.Document != null)
			{
				Document = _te.Document;
				_te.Document.Changed += this.DocumentContentChanged;
				_documentNotes = new DocumentNotes(Document);
				// Install attaches folding to the editor's text area; the manager is handed to the
				// notes so the next document swap can uninstall it.
				_documentNotes.setFoldingManager(FoldingManager.Install(_te.TextArea));
			}

			Instance = this;

		}

		/// <summary>
		/// Runs after each edit of the current document: marks it unsaved, adjusts both counts from
		/// the edit, then forwards the edit to DocumentContentChange listeners.
		/// </summary>
		private void DocumentContentChanged(object sender, DocumentChangeEventArgs e)
		{
			DocEdited = true;
			WordCount = getWordcount(Document.Text, _wordCount, e);
			ParagraphCount = getParagraphCount(Document.Text, _paragraphCount, e);
			OnDocumentContentChange(e);
		}

		/// <summary>
		/// Runs whenever the editor receives a new TextDocument, as from loadDocument or
		/// NewDocument.
		/// </summary>
		private void _te_DocumentChanged(object sender, EventArgs e)
		{
			Document = _te.Document;
			if (_documentNotes != null)
				FoldingManager.Uninstall(_documentNotes.FoldingManager);
			_documentNotes = new DocumentNotes(Document);
			_documentNotes.setFoldingManager(FoldingManager.Install(_te.TextArea));
			// A newly assigned document starts out unmodified, so loading or creating a file
			// clears the edited flag.
			DocEdited = false;
			sw.Restart();
			// Full scans set the baseline that the incremental counters in DocumentContentChanged
			// later adjust.
			WordCount = getWordcount(Document.Text);
			ParagraphCount = getParagraphCount(Document.Text);
			sw.Stop();
			Logger.Log(LogLevel.Trace, LogCategory.Performance, "Initial word and paragraph count time: " + sw.Elapsed);

			if (_te.Document != null)
			{
				// Subscribing only after the baseline count keeps later edits adjusting the right
				// totals.
				_te.Document.Changed += this.DocumentContentChanged;
			}

			OnDocumentChange(e);

		}

		#endregion

		#region File Operations

		/// <summary>
		/// Opens the file read-only and delegates; a failure to open is logged, shown to the user
		/// and reported as false.
		/// </summary>
		public bool loadDocument(string fileName)
		{
			Logger.Log(LogLevel.Info, LogCategory.IO, "Opening file: " + fileName);

			try
			{
				using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					return loadDocument(fileName, fs);
				}
			}
			catch (Exception ex)
			{
				Logger.Log(LogLevel.Error, LogCategory.IO, "Failed to open file: " + fileName);
				Logger.Log(LogLevel.Error, LogCategory.IO, "Exception: " + ex.Message);
				Utils.UserMessage_Error(String.Format("ImmersEd failed to open the file: {0}. System error: {1}", fileName, ex.Message));
				return false;
			}
		}

		/// <summary>
		/// Builds a new document from the stream and hands it to the editor, closing the stream in
		/// every case; on a read failure it tells the user, returns false and leaves the current
		/// document in place.
		/// </summary>
		public bool loadDocument(string fileName, Stream stream)
		{
			Logger.Log(LogLevel.Info, LogCategory.IO, "Loading file: " + fileName);

			try
			{
				TextDocument doc = new TextDocument();
				// Names ending in "rtf" go through RtfReader, which yields plain text; everything
				// else is read as text with encoding detection.
				if (fileName.EndsWith("rtf"))
				{
					RtfReader reader = new RtfReader();
					doc.Insert(0, reader.readRtfFile(stream));
				}
				else
				{
					StreamReader reader = new StreamReader(stream, true);
					
					try
					{
						// Reading one line makes the reader inspect the first bytes, so
						// CurrentEncoding reflects any byte-order mark it found.
						reader.ReadLine();
						if (reader.CurrentEncoding == Encoding.UTF8)
						{
							Logger.Log(LogLevel.Info, "File reported as UTF8, checking for validity.");
							// This UTF-8 encoding throws on invalid bytes, so a non-UTF-8 file
							// fails during ReadToEnd instead of decoding into replacement
							// characters.
							fileEncoding = new UTF8Encoding(true, true);
						}
						else
						{
							fileEncoding = reader.CurrentEncoding;
						}
						// Rereads from the start with the chosen encoding, which requires a
						// seekable stream.
						stream.Seek(0, SeekOrigin.Begin);
						reader = new StreamReader(stream, fileEncoding);
						string fullText;
						try
						{
							fullText = reader.ReadToEnd();
							
						}
						catch (ArgumentException)
						{
							// The strict decoder reports invalid bytes with
							// DecoderFallbackException, a kind of ArgumentException; the file is
							// then reread with the system default code page, which later saves
							// also use.
							Logger.Log(LogLevel.Info, LogCategory.IO, "File is invalid UTF8, reloading with default encoding.");
							stream.Seek(0, SeekOrigin.Begin);
							fileEncoding = Encoding.Default;
							reader = new StreamReader(stream, Encoding.Default);
							fullText = reader.ReadToEnd();
						}
	
						doc.Insert(0, fullText);
					}
					finally
					{
						if (reader != null)
							reader.Close();
					}

				}
				
				// Clears the undo history so undo cannot remove the loaded text and leave an empty
				// document.
				doc.UndoStack.ClearAll();

				// Listeners still see the old content here; assigning the editor's document next
				// triggers _te_DocumentChanged and then DocumentChange.
				OnDocumentChangePreview(new EventArgs());
				_te.Document = doc;
				// Set after the swap, so DocumentChange handlers still see the previous file name.
				CurrFileName = fileName;
				return true;
			}
			catch (Exception ex)
			{
				Logger.Log(LogLevel.Error, LogCategory.IO, "Failed to load file: " + fileName);
				Logger.Log(LogLevel.Error, LogCategory.IO, "Exception: " + ex.Message);
				Utils.UserMessage_Error(String.Format("ImmersEd failed to load the file: {0}. System error: {1}", fileName, ex.Message));
				return false;
			}
			finally
			{
				stream.Close();
			}
		}

		/// <summary>
		/// Returns whether the file itself was written.
		/// </summary>
		private bool saveDocumentToFile(string docText, string fullFilename, Encoding encoding)
		{
			// Up to five attempts; setting count to maxretry ends the loop after success or after
			// a non-retryable error.
			int count = 0;
			int maxretry = 5;
			string filename = fullFilename;
			bool saved = false;

			StreamWriter writer = null;
			
			while (count < maxretry)
			{
				try
				{
					writer = new StreamWriter(filename, false, encoding);
					writer.Write(docText);
					writer.Close();
					saved = true;
					
					// After the main file is written, a copy with the same file name goes to the
					// backup directory when one is configured; saved is already true, so a failure
					// here still returns true.
					if (AutoSaveModel.instance != null && !String.IsNullOrEmpty(AutoSaveModel.instance.BackupDir))
					{
						filename = Path.Combine(AutoSaveModel.instance.BackupDir, Path.GetFileName(fullFilename));
						writer = new StreamWriter(filename, false, encoding);
						writer.Write(docText);
						writer.Close();
					}
					count = maxretry;
				}
				catch (IOException ex)
				{
					//if the file is locked let it retry, otherwise give an error
					if (!IsFileLocked(ex) || count >= maxretry - 1)
					{
						// filename holds the backup path if the backup write was the one that
						// failed, so the message names the right location.
						System.Windows.MessageBox.Show(String.Format("Oops! Something is preventing ImmersEd from saving the file to {0}. Has the directory been moved or deleted?", filename), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
						count = maxretry;
					}
					else
					{
						Logger.Log(LogLevel.Info, "File locked when saving, waiting to retry");
						// Only lock errors are retried, with at most four 50 ms waits across the
						// five attempts.
						count++;
						System.Threading.Thread.Sleep(50);
					}
				}
				catch (UnauthorizedAccessException)
				{
					System.Windows.MessageBox.Show(String.Format("Oops! ImmersEd is not allowed to save the file to {0}. Is it read-only?", filename), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					count = maxretry;
				}
				finally
				{
					// Releases the file when Write threw; on success the writer is already closed.
					if (writer != null)
						writer.Close();
				}
			}
			return saved;
		}

		private static bool IsFileLocked(IOException exception)
		{
			// An HRESULT built from a Win32 error carries the Win32 code in its low 16 bits; the
			// mask keeps only those bits for comparison with the two codes treated as a lock.
			int errorCode = Marshal.GetHRForException(exception) & ((1 << 16) - 1);
			return errorCode == 32 || errorCode == 33;
		}

		public bool saveDocument(string fileName) {
			Logger.Log(LogLevel.Info, LogCategory.IO, "Saving file: " + fileName);
			// RTF output is generated from the plain text using only the editor's font family and
			// size, so other formatting in an existing RTF file would be lost, which the prompt
			// warns about.
			if (fileName.EndsWith("rtf"))
			{
				if (!RtfReader.IsImmersEdRTFOrNonExistent(fileName))
				{
					string msg = "You are overwriting an RTF file that wasn't saved by ImmersEd. If you do this you will lose any formatting that was in the original file. Are you sure you want to do this?\n\nYes to save. No to cancel.";
					string caption = "Warning";
					MessageBoxButton messageboxbtn = MessageBoxButton.YesNo;
					MessageBoxImage icon = MessageBoxImage.Warning;
					MessageBoxResult result;

					result = MessageBox.Show(msg, caption, messageboxbtn, icon);
					
					if (result.Equals(MessageBoxResult.No)) return false;
				}
				UTF8Encoding encoding = new UTF8Encoding();
				string rtfText = RtfReader.convertToRtf(_te.Document.Text, _te.FontFamily.Source, _te.FontSize);

				if (!saveDocumentToFile(rtfText, fileName, encoding)) return false;
			}
			else
			{
				// Plain text is written with the encoding detected at load time.
				if (!saveDocumentToFile(_te.Text, fileName, FileEncoding)) return false;
			}
			

			// Autosave writes reuse this method but must not change the current file name, clear
			// the edited flag or add the autosave file to the recent-file history.
			if (!fileName.Equals(AutoSaveFileName))
			{
				CurrFileName = fileName;
				DocEdited = false;
				AppSettings.instance.addFileToHistory(fileName);
				AppSettings.instance.save();
			}

			return true;
		}

		/// <summary>
		/// Name and encoding are reset before the preview event; assigning an empty document then
		/// runs _te_DocumentChanged, which sets both counts to zero.
		/// </summary>
		public void NewDocument()
		{
			CurrFileName = String.Empty;
			FileEncoding = defaultEncoding;
			OnDocumentChangePreview(new EventArgs());

			_te.Document = new TextDocument("");
		}

		#endregion

		#region Wordcounting

		private int getWordcount(string text)
		{
			// Counts the non-empty pieces between separator matches, so leading, trailing or
			// repeated separators add no words.
			int val = Utils.WordSeparatorRegex.Split(text).Where<String>(s => { return !String.IsNullOrEmpty(s); }).Count<String>();
			return val;
		}

		private bool isSepChar(char c)
		{
			return Utils.WordSeparatorRegex.IsMatch(c.ToString());
		}

		private bool isJoiningChar(char c)
		{
			return joinchars.Contains<char>(c);
		}

		/// <summary>
		/// Returns how many words changedText accounts for, judged against the current text around
		/// the edit. The up to ten characters before beforeOffset and after afterOffset decide
		/// whether each edge of the change meets a word boundary. A word cut at a joined edge
		/// merges with its neighbour and is subtracted, while an inner separator with joined edges
		/// on both sides adds one. Example: inserting "x y" after "ab" in "abcd" gives 2 words, +1
		/// for the separator, -1 for each joined edge, so 1, because "abcd" became "abx" and "ycd".
		/// </summary>
		private int getWordDiff(string originalText, int beforeOffset, int afterOffset, string changedText)
		{
			if (String.IsNullOrEmpty(changedText))
				return 0;
			int startoffset = (beforeOffset - 10) < 0 ? 0 : (beforeOffset - 10);
			string endOfWord = originalText.Substring(startoffset, beforeOffset - startoffset);
			// Before the first character there is nothing to join to, so the start of the text
			// counts as a boundary.
			bool changeStartNonSep = (beforeOffset > 0) ? nonSepEndRegex.IsMatch(endOfWord) : true;

			// Takes up to ten characters following the inserted text, fewer near the end of the
			// document.
			string startOfWord = originalText.Substring(afterOffset, (afterOffset + 10 > (originalText.Length - 1)) ? (originalText.Length - afterOffset) : 10);
			bool changeEndNonSep = (afterOffset < originalText.Length) ? nonSepStartRegex.IsMatch(startOfWord) : true;

			int val = getWordcount(changedText);

			if (val > 0)
			{
				int sepcount = getSeparatorCount(changedText);
				if (sepcount > 0 && !changeStartNonSep && !changeEndNonSep) val++;
				if (!isSepChar(changedText[0]) && !changeStartNonSep) val--;
				if (!isSepChar(changedText[changedText.Length-1]) && !changeEndNonSep) val--;

				//sanity check
				if (val < 0)
					val = 0;
			}
			else if (!changeStartNonSep && !changeEndNonSep)
			{
				// Here the change is all separators with word characters on both sides: a space
				// typed into "abcd" splits one word into two and counts 1, while a lone apostrophe
				// or hyphen joins and counts 0.
				if (changedText.Length != 1 || !isJoiningChar(changedText[0]))
					val = 1;
			}


			return val;
		}

		/// <summary>
		/// Removed and inserted text are both judged against the text after the edit and the same
		/// surrounding span; the new total is the old one minus the removed words plus the inserted
		/// ones, e.g. 3 - 1 + 0 gives 2.
		/// </summary>
		private int getWordcount(string text, int prevWordCount, DocumentChangeEventArgs e)
		{
			sw.Restart();

			int offset = e.Offset;
			// End of the inserted text in the current document; for a pure deletion it equals
			// offset.
			int afterOffset = offset + e.InsertionLength;

			int wordDiffRemoved = getWordDiff(text, offset, afterOffset, e.RemovedText);
			//now try with the change text
			int wordDiffInserted = getWordDiff(text, offset, afterOffset, e.InsertedText);

			int wordCount = prevWordCount - wordDiffRemoved + wordDiffInserted;
			sw.Stop();
			Logger.Log(LogLevel.Trace, LogCategory.Performance, "Wordcount time: " + sw.Elapsed);
			return wordCount;
		}
		#endregion 

		#region Paragraphcounting

		private int getSeparatorCount(string text)
		{
			int val = Utils.WordSeparatorRegex.Matches(text).Count;
			return val;
		}

		private int getParagraphSeparatorCount(string text)
		{
			int val = ParagraphSeparatorRegex.Matches(text).Count;
			return val;
		}

		private bool isParaSepChar(char c)
		{
			return c == '\n' || c == '\r';
		}

		private int getParagraphCount(string text)
		{
			// Whitespace-only pieces are ignored, so blank text yields zero paragraphs.
			int val = ParagraphSeparatorRegex.Split(text).Where<String>(s => { return !String.IsNullOrWhiteSpace(s); }).Count<String>();
			return val;
		}

		/// <summary>
		/// Same scheme as the incremental word counter, with paragraph breaks in place of word
		/// separators.
		/// </summary>
		private int getParagraphCount(string text, int prevParagraphCount, DocumentChangeEventArgs e)
		{
			sw.Restart();

			int offset = e.Offset;
			int afterOffset = offset + e.InsertionLength;

			int paraDiffRemoved = getParagraphDiff(text, offset, afterOffset, e.RemovedText);
			//now try with the change text
			int paraDiffInserted = getParagraphDiff(text, offset, afterOffset, e.InsertedText);

			int paraCount = prevParagraphCount - paraDiffRemoved + paraDiffInserted;
			sw.Stop();
			Logger.Log(LogLevel.Trace, LogCategory.Performance, "Paragraph count time: " + sw.Elapsed);
			return paraCount;
		}

		/// <summary>
		/// Paragraph version of getWordDiff: an edge next to trailing or leading line breaks is a
		/// boundary, and a piece cut at a joined edge merges with the neighbouring paragraph.
		/// </summary>
		private int getParagraphDiff(string originalText, int beforeOffset, int afterOffset, string changedText)
		{
			if (String.IsNullOrEmpty(changedText))
				return 0;

			int startoffset = (beforeOffset - 10) < 0 ? 0 : (beforeOffset - 10);
			string endOfpara = originalText.Substring(startoffset, beforeOffset-startoffset);
			bool changeStartNonSep = (beforeOffset > 0) ? NonParaEndRegex.IsMatch(endOfpara) : true;

			string startOfpara = originalText.Substring(afterOffset, (afterOffset + 10 > (originalText.Length - 1)) ? (originalText.Length - afterOffset) : 10);
			bool changeEndNonSep = (afterOffset < originalText.Length) ? NonParaStartRegex.IsMatch(startOfpara) : true;

			int val = getParagraphCount(changedText);

			if (val > 0)
			{
				int sepcount = getParagraphSeparatorCount(changedText);
				if (sepcount > 0 && !changeStartNonSep && !changeEndNonSep) val++;
				if (!isParaSepChar(changedText[0]) && !changeStartNonSep) val--;
				if (!isParaSepChar(changedText[changedText.Length - 1]) && !changeEndNonSep) val--;

				//sanity check
				if (val < 0)
					val = 0;
			}
			else if (!changeStartNonSep && !changeEndNonSep && changedText.Length != 1)
				val = 1;

			// In the branch above, text with no paragraph content and text on both sides adds a
			// paragraph unless it is a single character, since one line-break character cannot
			// form a break; inserting "\n\n" between "ab" and "cd" counts 1.
			return val;
		}
		
		#endregion
	}
}
