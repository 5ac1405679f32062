/*
 * Lists four log categories: general, performance, IO and user input.
 */
namespace ImmerseLib.Util
{
    public enum LogCategory
    {
        General,
        Performance,
        IO,
        UserInput,
    }
}
