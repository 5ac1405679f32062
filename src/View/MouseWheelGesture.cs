/*
 * Mouse gesture that matches wheel turns, either in any direction or only up or only down, so
 * wheel movement can be bound to commands like other mouse gestures.
 */
using System.Windows.Input;

namespace ImmerseLib.View
{
    public class MouseWheelGesture : MouseGesture
    {
        public MouseWheelGesture() : base(MouseAction.WheelClick)
        {
            mouseWheelAction = MouseWheelAction.AllMovement;
        }

        private MouseWheelAction mouseWheelAction;
        public MouseWheelAction MouseWheelAction { get => mouseWheelAction; set => mouseWheelAction = value; }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            if (base.Matches(targetElement, inputEventArgs))
            {
                if (inputEventArgs is MouseWheelEventArgs mouseWheelInput)
                {
                    // The sign of Delta gives the direction: -120 matches WheelDown or
                    // AllMovement, +120 matches WheelUp or AllMovement, and a zero delta matches
                    // only AllMovement.
                    if (MouseWheelAction == MouseWheelAction.AllMovement || 
                        (MouseWheelAction == MouseWheelAction.WheelDown && mouseWheelInput.Delta < 0) || 
                        (MouseWheelAction == MouseWheelAction.WheelUp && mouseWheelInput.Delta > 0))
                        return true;
                }
            }
            return false;
        }
    }
}
