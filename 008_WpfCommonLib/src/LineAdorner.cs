/*
 * Draws one straight line from StartPt to EndPt over the adorned element, using Color and
 * Thickness with a new Pen on each render. These are plain properties, so changing them does not
 * by itself trigger a redraw. TempObject is not used in drawing.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;

namespace WpfCommonLib
{
  public class LineAdorner : Adorner
  {
    public LineAdorner(UIElement adornedElement) : base(adornedElement) { }
    protected override void OnRender(DrawingContext drawingContext)
    {
      drawingContext.DrawLine(
        new Pen(this.Color, this.Thickness), this.StartPt, this.EndPt);
    }

    public Brush Color { get; set; }
    public double Thickness { get; set; }
    public Point StartPt { get; set; }
    public Point EndPt { get; set; }
    public object TempObject { get; set; }
  }
}
