/*
 * Lists which mouse wheel movement an action responds to: all, up only or down only.
 */
namespace ImmerseLib.View
{
    public enum MouseWheelAction
    {
        AllMovement,
        WheelUp,
        WheelDown,
    }
}
