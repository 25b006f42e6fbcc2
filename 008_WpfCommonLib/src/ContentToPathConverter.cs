using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Media;

namespace WpfCommonLib
{
    public class ContentToPathConverter : IValueConverter
    {
        /// <summary>
        /// Traces a trapezoid over the panel: bottom-left, top edge from a quarter to three
        /// quarters of the width, bottom-right, back to bottom-left. A 100 by 20 panel puts the top
        /// corners at x 25 and 75.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var pathsegment = new PathSegmentCollection();
            DockPanel target = (DockPanel)value;
            var Thr_H = target.ActualHeight;
            var Thr_W = target.ActualWidth;
            pathsegment.Add(new LineSegment(new System.Windows.Point(0, Thr_H), true));
			pathsegment.Add(new LineSegment(new System.Windows.Point(Thr_W * 0.25, 0), true));
			pathsegment.Add(new LineSegment(new System.Windows.Point(Thr_W * 0.75, 0), true));
			pathsegment.Add(new LineSegment(new System.Windows.Point(Thr_W, Thr_H), true));
			pathsegment.Add(new LineSegment(new System.Windows.Point(0, Thr_H), true));
            return pathsegment;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
