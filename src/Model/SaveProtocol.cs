/*
 * Lists three save protocol options: by minutes, by words or by paragraphs.
 */
namespace ImmerseLib.Model
{
    public enum SaveProtocol
    {
        Minutes,
        Words,
        Paragraphs,
    }
}
