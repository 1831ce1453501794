/*
 * A Thumb that resizes the Grid directly containing it while it is dragged. At drag start it
 * records the mouse position in screen coordinates and the Grid's actual size. Each drag delta
 * sets the size to that original size plus the total mouse travel since the start, clamped to the
 * Grid's Min and Max, on each axis enabled by the two flags. The delta handler depends on the
 * three fields written at drag start. On Loaded, the cursor is chosen once from the parent type
 * and the flags.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Zendeno.ControlLibrary
{
    [Description("Thumb control that resizes its parent grid (Doesn't work on a type other then Grid)")]
    public class p3dThumbResizeParent : Thumb
    {
        [Description("Defines whether the parent grid can resize horizontally")]
        public bool CanParentResizeHorizontal
        {
            get => (bool)GetValue(CanParentResizeHorizontalProperty);
            set => SetValue(CanParentResizeHorizontalProperty, value);
        }
        public static readonly DependencyProperty CanParentResizeHorizontalProperty = DependencyProperty
            .Register("CanParentResizeHorizontal", typeof(bool), typeof(p3dThumbResizeParent)
                , new UIPropertyMetadata(true)
            );

        [Description("Defines whether the parent grid can resize vertically")]
        public bool CanParentResizeVertical
        {
            get => (bool)GetValue(CanParentResizeVerticalProperty);
            set => SetValue(CanParentResizeVerticalProperty, value);
        }
        public static readonly DependencyProperty CanParentResizeVerticalProperty = DependencyProperty
            .Register("CanParentResizeVertical", typeof(bool), typeof(p3dThumbResizeParent)
                , new UIPropertyMetadata(true)
            );

        public p3dThumbResizeParent()
        {
            DragStarted += onDragStart;
            DragDelta += onDragDeltaResize;
            DragCompleted += onDragEnd;
            Loaded += SetCursor;
        }

        private static void onDragStart(object sender, DragStartedEventArgs e)
        {
            // The type must match exactly, so a class derived from Grid is skipped as well. In
            // that case no origin is recorded.
            if(((p3dThumbResizeParent)sender).Parent.GetType() != typeof(Grid)) { return; }
            var parent = (Grid)((p3dThumbResizeParent)sender).Parent;
            var thumb = (p3dThumbResizeParent)sender;
            //I need the parent as a Grid to be able to change its size
            thumb._resizeOrigin = thumb.PointToScreen(Mouse.GetPosition(thumb));
            // ActualWidth is used because Width may still be NaN (Auto) before the first resize.
            thumb._originalParentWidth = parent.ActualWidth;
            thumb._originalParentHeight = parent.ActualHeight;
        }

        private static void onDragEnd(object sender, DragCompletedEventArgs e)
        {
            // Marking the event handled stops ordinary handlers further up the tree from receiving
            // it.
            e.Handled = true;
        }

        public static void onDragDeltaResize(object sender, DragDeltaEventArgs e)
        {
            if(((p3dThumbResizeParent)sender).Parent.GetType() != typeof(Grid)) { return; }
            var parent = (Grid)((p3dThumbResizeParent)sender).Parent;
            var thumb = (p3dThumbResizeParent)sender;
            // Example: original height 200, origin Y 500, and mouse now at Y 540 give a new height
            // of 240. The size comes from total travel since the start, not from e.VerticalChange.
            var resizeEnd = thumb.PointToScreen(Mouse.GetPosition(thumb)); // Work out the new mouse position at the end of the resize

            if (thumb.CanParentResizeVertical)
            {
                var newHeight = thumb._originalParentHeight + resizeEnd.Y - thumb._resizeOrigin.Y;
                // A negative result leaves the previous height unchanged. For example, dragging up
                // 250 px from a height of 200 gives -50, and nothing is written.
                if (newHeight >= 0)
                {
                    newHeight = Math.Max(newHeight, parent.MinHeight);
                    // MaxHeight defaults to positive infinity, so there is no upper bound unless
                    // one is set. With MinHeight 100, a computed 80 becomes 100.
                    newHeight = Math.Min(newHeight, parent.MaxHeight);
                    // This writes a fixed local Height on the Grid, and it remains after the drag
                    // ends.
                    parent.Height = newHeight;
                }
            }

            // The same computation as the vertical case, using the X coordinates and the width
            // limits.
            if (((p3dThumbResizeParent)sender).CanParentResizeHorizontal)
            {
                var newWidth = thumb._originalParentWidth + resizeEnd.X - thumb._resizeOrigin.X;
                if (newWidth >= 0)
                {
                    newWidth = Math.Max(newWidth, parent.MinWidth);
                    newWidth = Math.Min(newWidth, parent.MaxWidth);
                    parent.Width = newWidth;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Per-instance drag state, written only by onDragStart and read by onDragDeltaResize.
        /// </summary>
        private System.Windows.Point _resizeOrigin;
        private double _originalParentWidth;
        private double _originalParentHeight;

        /// <summary>
        /// Runs on Loaded only, so later changes to the flags or the parent do not update the
        /// cursor. Both axes give the diagonal NWSE cursor, and one axis gives WE or NS. With
        /// neither axis, or a parent that is not a Grid, the cursor is No.
        /// </summary>
        public static void SetCursor(object sender, EventArgs e)
        {
            var elem = sender as p3dThumbResizeParent;
            if (elem.Parent?.GetType() != typeof(Grid))
            {
                elem.Cursor = Cursors.No;
            }
            else
            {
                if (elem.CanParentResizeHorizontal && elem.CanParentResizeVertical)
                {
                    elem.Cursor = Cursors.SizeNWSE;
                }
                else if (elem.CanParentResizeHorizontal && !elem.CanParentResizeVertical)
                {
                    elem.Cursor = Cursors.SizeWE;
                }
                else if (!elem.CanParentResizeHorizontal && elem.CanParentResizeVertical)
                {
                    elem.Cursor = Cursors.SizeNS;
                }
                else
                {
                    elem.Cursor = Cursors.No;
                }
            }
        }
    }
}
