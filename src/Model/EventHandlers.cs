/*
 * Declares the model layer's event delegate types; all take a sender and EventArgs, except the
 * content and note-section handlers, which receive AvalonEdit's DocumentChangeEventArgs describing
 * the edit.
 */
using System;
using ICSharpCode.AvalonEdit.Document;

namespace ImmerseLib.Model
{
    public delegate void DocumentChangeEventHandler(object sender, EventArgs e);
    public delegate void DocumentChangePreviewEventHandler(object sender, EventArgs e);
    public delegate void DocumentContentChangeEventHandler(object sender,
        DocumentChangeEventArgs e);
    public delegate void LineCountChangedEventHandler(object sender, EventArgs e);
    public delegate void NoteSectionChangedEventHandler(object sender, DocumentChangeEventArgs e);
    public delegate void NoteDeletedEventHandler(object sender, EventArgs e);
}
