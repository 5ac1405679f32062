/*
 * DockPanel subclass adding a ReverseOrder bool dependency property, false by default, whose CLR
 * setter also asks for a redraw.
 */
using System.Windows;

namespace ImmerseLib
{
    public class ReversibleDockPanel : System.Windows.Controls.DockPanel
    {
        public static readonly DependencyProperty ReverseOrderProperty =
            DependencyProperty.Register("ReverseOrder", typeof(bool), typeof(ReversibleDockPanel));

        public bool ReverseOrder
        {
            get { return (bool)this.GetValue(ReverseOrderProperty); }
            set {
                // Values set through SetValue directly, as bindings do, bypass this setter and its
                // redraw.
                this.SetValue(ReverseOrderProperty, value);
                this.InvalidateVisual();
            }
        }

        public ReversibleDockPanel()
            : base()
        {
        }
    }
}
