/*
 * WPF adorner that paints one rectangle over its adorned element, using the brushes, origin and
 * size that the caller sets on its properties.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace WpfCommonLib
{
    public class RectangleAdorner : Adorner
    {
        public Brush BackColor { get; set; }
        public Brush BorderColor { get; set; }
        public double Thickness { get; set; }
        /// <summary>
        /// Width and Height hide FrameworkElement.Width and Height, so they size only the drawn
        /// rectangle and not the adorner's layout.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        public Point BasePoint { get; set; }

        public object TempObject { get; set; }

        public RectangleAdorner(UIElement adornedElement): base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(BackColor, new Pen(BorderColor, Thickness), new Rect(BasePoint, new Size(Width, Height)));
        }
    }
}
