using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RealPresenceDesktop.View.SideBar
{
    /// <summary>
    /// A Canvas whose children can be moved with the mouse. Whether a child may be moved is the
    /// attached CanBeDragged flag, which the side bar sets on every panel it creates; a child of
    /// any other panel only carries the flag.
    /// </summary>
    public class DragCanvas : Canvas
    {
        public static readonly DependencyProperty CanBeDraggedProperty =
            DependencyProperty.RegisterAttached("CanBeDragged", typeof(bool), typeof(DragCanvas),
                new UIPropertyMetadata(false));

        public static bool GetCanBeDragged(UIElement element)
        {
            if (element == null)
            {
                return false;
            }
            return (bool)element.GetValue(CanBeDraggedProperty);
        }

        public static void SetCanBeDragged(UIElement element, bool value)
        {
            if (element != null)
            {
                element.SetValue(CanBeDraggedProperty, value);
            }
        }

        private UIElement _dragged;
        private Point _startPoint;
        private double _startLeft;
        private double _startTop;

        /// <summary>
        /// A press on a movable child (or anything inside it) picks that child up; the child is
        /// brought in front of its siblings while it is moved.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            UIElement child = FindChild(e.OriginalSource as DependencyObject);
            if (child == null || !GetCanBeDragged(child))
            {
                return;
            }
            _dragged = child;
            _startPoint = e.GetPosition(this);
            _startLeft = ReadOffset(Canvas.GetLeft(child));
            _startTop = ReadOffset(Canvas.GetTop(child));
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_dragged == null)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _dragged = null;
                return;
            }
            Point position = e.GetPosition(this);
            double left = _startLeft + position.X - _startPoint.X;
            double top = _startTop + position.Y - _startPoint.Y;

            // The child stays within the canvas.
            left = Math.Max(0, Math.Min(left, this.ActualWidth - _dragged.RenderSize.Width));
            top = Math.Max(0, Math.Min(top, this.ActualHeight - _dragged.RenderSize.Height));
            Canvas.SetLeft(_dragged, left);
            Canvas.SetTop(_dragged, top);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            _dragged = null;
        }

        /// <summary>
        /// The direct child of this canvas that holds the given element, or null.
        /// </summary>
        private UIElement FindChild(DependencyObject element)
        {
            while (element != null)
            {
                // Text elements (a Run in a TextBlock) are not in the visual tree.
                DependencyObject parent = element is Visual
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
                if (parent == this)
                {
                    return element as UIElement;
                }
                element = parent;
            }
            return null;
        }

        private static double ReadOffset(double value)
        {
            return double.IsNaN(value) ? 0 : value;
        }
    }
}
