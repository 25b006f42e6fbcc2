using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace WpfCommonLib
{
  /// <summary>
  /// Draws a see-through copy ("ghost") of a dragged element over the owner. LeftOffset and
  /// TopOffset are the pointer position in the owner's coordinates; the ghost is placed so that
  /// the pointer sits at the given offset inside it.
  /// </summary>
  public class DragAdorner : Adorner
  {
    private Brush ghost;
    private Size ghostSize;
    private readonly double opacity;
    private readonly Point offset;
    private double leftOffset;
    private double topOffset;

    public DragAdorner(UIElement owner, UIElement adornElement, Point offset)
      : this(owner, adornElement, 0.5, offset) { }

    public DragAdorner(UIElement owner, UIElement adornElement, double opacity, Point offset)
      : base(owner)
    {
      this.opacity = opacity;
      this.offset = offset;
      this.IsHitTestVisible = false;
      ChangeVisualBrush(adornElement);
    }

    public double LeftOffset
    {
      get { return this.leftOffset; }
      set { this.leftOffset = value; InvalidateVisual(); }
    }

    public double TopOffset
    {
      get { return this.topOffset; }
      set { this.topOffset = value; InvalidateVisual(); }
    }

    /// <summary>
    /// Shows another element's look in the ghost.
    /// </summary>
    public void ChangeVisualBrush(UIElement element)
    {
      this.ghost = new VisualBrush(element) { Opacity = this.opacity };
      this.ghostSize = element.RenderSize;
      InvalidateVisual();
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      drawingContext.DrawRectangle(this.ghost, null,
        new Rect(new Point(this.leftOffset - this.offset.X, this.topOffset - this.offset.Y), this.ghostSize));
    }
  }
}
