using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WpfCommonLib
{
    /// <summary>
    /// A Grid whose background image takes clicks only where it is not fully transparent, so a
    /// shaped image (such as a tab) lets clicks on its transparent corners through. The image is
    /// taken as stretched over the whole grid. Children are hit-tested as usual.
    /// </summary>
    public class OpaqueBackimageClickableGrid : Grid
    {
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            var brush = this.Background as ImageBrush;
            var source = (brush != null) ? brush.ImageSource as BitmapSource : null;
            if (source != null && this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                Point p = hitTestParameters.HitPoint;
                int x = (int)(p.X * source.PixelWidth / this.ActualWidth);
                int y = (int)(p.Y * source.PixelHeight / this.ActualHeight);
                if (x >= 0 && y >= 0 && x < source.PixelWidth && y < source.PixelHeight)
                {
                    var pixel = new byte[4];
                    new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0)
                        .CopyPixels(new Int32Rect(x, y, 1, 1), pixel, 4, 0);
                    if (pixel[3] == 0)
                    {
                        return null;
                    }
                }
            }
            return base.HitTestCore(hitTestParameters);
        }
    }
}
