/*
 * Builds the outline of a trapezoid that is narrow at the top from a DockPanel's current size and
 * returns it as path segments; conversion runs one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Media;

namespace WpfCommonLib
{
    public class ContentToPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var segments = new PathSegmentCollection();
            DockPanel target = (DockPanel)value;
            var height = target.ActualHeight;
            var width = target.ActualWidth;
            // With width 100 and height 20 the points are (0,20), (25,0), (75,0), (100,20) and
            // back to (0,20), so the top edge spans the middle half.
            segments.Add(new LineSegment(new System.Windows.Point(0, height), true));
			segments.Add(new LineSegment(new System.Windows.Point(width * 0.25, 0), true));
			segments.Add(new LineSegment(new System.Windows.Point(width * 0.75, 0), true));
			segments.Add(new LineSegment(new System.Windows.Point(width, height), true));
			segments.Add(new LineSegment(new System.Windows.Point(0, height), true));
            return segments;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
