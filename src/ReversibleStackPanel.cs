/*
 * A stack panel that can lay its children out backwards from the far edge and can squeeze chosen
 * children to fit. Measuring stacks the children by height. When everything together would
 * overflow, the children marked with the attached Constrain flag share whatever height the others
 * leave, in proportion to what each asked for. Arranging places the children one after another
 * along the Orientation axis, starting at the far end when ReverseOrder is set, and stretches them
 * across the other axis when the panel itself stretches. Arranging relies on each child's
 * DesiredSize from the last measure, including the reduced sizes of constrained children.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ImmerseLib
{
    public class ReversibleStackPanel : StackPanel
    {
        #region Properties
        public bool ReverseOrder
        {
            get { return (bool)GetValue(ReverseOrderProperty); }
            set { SetValue(ReverseOrderProperty, value); InvalidateVisual(); }
        }

        #endregion

        #region Dependency Properties
        /// <summary>
        /// Defaults to false; a change arranges the panel again, however it is set.
        /// </summary>
        public static readonly DependencyProperty ReverseOrderProperty =
            DependencyProperty.Register("ReverseOrder", typeof(bool), typeof(ReversibleStackPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));


        #endregion

        #region Property Helpers
        public static bool GetConstrain(DependencyObject obj)
        {
            return (bool)obj.GetValue(ConstrainProperty);
        }

        /// <summary>
        /// Setting Constrain on a child makes its parent panel measure again, because the property
        /// is registered with AffectsParentMeasure. The default is false.
        /// </summary>
        public static void SetConstrain(DependencyObject obj, bool value)
        {
            obj.SetValue(ConstrainProperty, value);
        }

        // Using a DependencyProperty as the backing store for Constrain.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ConstrainProperty =
            DependencyProperty.RegisterAttached("Constrain", typeof(bool), typeof(ReversibleStackPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure));
        #endregion

        #region Override Methods

        /// <summary>
        /// Reused across measure passes and cleared at the start of each one.
        /// </summary>
        private List<UIElement> _constrainableChildren = new List<UIElement>();
        /// <summary>
        /// Shrinks constrainable children proportionally when all children do not fit the available height
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Heights are summed and widths take the maximum whatever the Orientation, so the
            // desired size always describes a vertical stack.
            double height = 0;
            double width = 0;
            double constrainableHeight = 0;
            double unconstrainableHeight = 0;

            _constrainableChildren.Clear();

            foreach (UIElement child in InternalChildren)
            {
                // Every child is first measured with the full available space, to learn how tall
                // it wants to be.
                child.Measure(availableSize);
                if (GetConstrain(child))
                {
                    _constrainableChildren.Add(child);
                    constrainableHeight += child.DesiredSize.Height;
                }
                else
                {
                    unconstrainableHeight += child.DesiredSize.Height;
                    height += child.DesiredSize.Height;
                    width = Math.Max(width, child.DesiredSize.Width);
                }
            }

            double totalDesiredHeight = constrainableHeight + unconstrainableHeight;
            // Resizing starts only when the stack overflows. With an infinite available
            // height, as inside a scroll viewer, it never starts.
            bool needsResizing = totalDesiredHeight > availableSize.Height;
            // Height left for the constrained children after the others, never below
            // zero.
            double remainingHeight = Math.Max(availableSize.Height - unconstrainableHeight, 0);
            foreach (UIElement child in _constrainableChildren)
            {

                if (needsResizing)
                {
                    // Each constrained child gets a share of the remaining height in
                    // proportion to what it asked for. Example: 300 available and 100
                    // unconstrained leaves 200. Constrained children that asked for
                    // 150 and 250 (a total of 500, which is over 300) get 150/400 ×
                    // 200 = 75 and 250/400 × 200 = 125. When they all asked for
                    // nothing, each gets nothing.
                    double proportionalDesiredHeight = constrainableHeight > 0 ? child.DesiredSize.Height / constrainableHeight : 0;
                    double actualChildHeight = proportionalDesiredHeight * remainingHeight;
                    child.Measure(new Size(availableSize.Width, actualChildHeight));
                }

                // After a new measure, DesiredSize holds the reduced height, so the
                // panel reports the squeezed total.
                height += child.DesiredSize.Height;
                width = Math.Max(width, child.DesiredSize.Width);
            }

            return new Size(width, height);
        }


        /// <summary>
        /// Modification - take in account ReverseOrder flag
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {

            // When reversed, the running offset starts at the far edge of the stacking axis and
            // moves back from there.
            double offsetX = ReverseOrder && Orientation == Orientation.Horizontal ? arrangeSize.Width : 0;
            double offsetY = ReverseOrder && Orientation == Orientation.Vertical ? arrangeSize.Height : 0;

            foreach (UIElement element in InternalChildren.Cast<UIElement>())
            {
                Size desiredSize = element.DesiredSize;
                if (ReverseOrder)
                {
                    if (Orientation == Orientation.Horizontal)
                    {
                        // Stepping back before placing means each child ends where the previous
                        // one began. In a vertical panel 300 high, children 100 and 50 high land
                        // at 200 and 150.
                        offsetX -= desiredSize.Width;
                    }
                    else
                    {
                        offsetY -= desiredSize.Height;
                    }
                }
                if (Orientation == Orientation.Horizontal)
                {
                    // A child takes the panel's full cross-axis size only when the panel stretches
                    // on that axis; otherwise it keeps its desired size.
                    if (this.VerticalAlignment == VerticalAlignment.Stretch)
                    {
                        desiredSize.Height = arrangeSize.Height;
                    }
                }
                else
                {
                    if (Orientation == Orientation.Vertical)
                    {
                        if (this.HorizontalAlignment == HorizontalAlignment.Stretch)
                        {
                            desiredSize.Width = arrangeSize.Width;
                        }
                    }
                }
                element.Arrange(new Rect(new Point(offsetX, offsetY), desiredSize));
                if (!ReverseOrder)
                {
                    if (Orientation == Orientation.Horizontal)
                    {
                        offsetX += desiredSize.Width;
                    }
                    else
                    {
                        offsetY += desiredSize.Height;
                    }
                }
            }

            // A stretching panel claims the whole arrange size. Otherwise it reports the stacked
            // total along the stacking axis: 150 for children 100 and 50 high. In reverse order the
            // offset has moved back from the far edge by that total.
            if (Orientation == Orientation.Horizontal)
            {
                if (this.HorizontalAlignment == HorizontalAlignment.Stretch)
                {
                    return arrangeSize;
                }
                else
                {
                    return new Size(ReverseOrder ? arrangeSize.Width - offsetX : offsetX, arrangeSize.Height);
                }
            }
            else
            {
                if (this.VerticalAlignment == VerticalAlignment.Stretch)
                {
                    return arrangeSize;
                }
                else
                {
                    return new Size(arrangeSize.Width, ReverseOrder ? arrangeSize.Height - offsetY : offsetY);
                }
            }
        }



        #endregion
    }
}
