using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// Lays its children out in a row, like a horizontal StackPanel, and magnifies the child under
    /// the pointer (and, less, its neighbours) in the way of a dock: the whiteboard's tool buttons.
    /// The magnification is a render transform, so the row itself keeps its size.
    /// </summary>
    public class FishEyePanel : Panel
    {
        public static readonly DependencyProperty MagnificationProperty =
            DependencyProperty.Register("Magnification", typeof(double), typeof(FishEyePanel),
                new FrameworkPropertyMetadata(1.5, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// How much the child right under the pointer grows; 1 turns the effect off.
        /// </summary>
        public double Magnification
        {
            get { return (double)GetValue(MagnificationProperty); }
            set { SetValue(MagnificationProperty, value); }
        }

        public FishEyePanel()
        {
            // A transparent background lets the panel see the pointer between its children too.
            this.Background = Brushes.Transparent;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0;
            double height = 0;
            Size childAvailable = new Size(double.PositiveInfinity, availableSize.Height);
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(childAvailable);
                width += child.DesiredSize.Width;
                height = Math.Max(height, child.DesiredSize.Height);
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Arrange(new Rect(x, 0, child.DesiredSize.Width, finalSize.Height));
                x += child.DesiredSize.Width;
            }
            return finalSize;
        }

        /// <summary>
        /// A child's scale falls off with its distance from the pointer: full magnification at
        /// its centre, none from two child widths away.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            double pointerX = e.GetPosition(this).X;
            double x = 0;
            foreach (UIElement child in InternalChildren)
            {
                double width = child.DesiredSize.Width;
                double centre = x + width / 2;
                double reach = Math.Max(width * 2, 1);
                double closeness = Math.Max(0, 1 - Math.Abs(pointerX - centre) / reach);
                SetScale(child, 1 + (Magnification - 1) * closeness);
                x += width;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            foreach (UIElement child in InternalChildren)
            {
                SetScale(child, 1);
            }
        }

        private static void SetScale(UIElement child, double scale)
        {
            ScaleTransform transform = child.RenderTransform as ScaleTransform;
            if (transform == null || transform.IsFrozen)
            {
                transform = new ScaleTransform();
                child.RenderTransform = transform;
                child.RenderTransformOrigin = new Point(0.5, 0.5);
            }
            transform.ScaleX = scale;
            transform.ScaleY = scale;
        }
    }
}
