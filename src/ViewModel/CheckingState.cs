/*
 * Lists the states of an update check: idle, retrieving, and three results.
 */
namespace ImmerseLib.ViewModel
{
    public enum CheckingState
    {
        Idle,
        Retrieving,
        NoUpdate,
        UpdateExists,
        ConnectionError,
    }
}
