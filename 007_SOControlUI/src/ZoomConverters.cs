/*
 * Two WPF value converters for a zoom control. One maps a zoom factor to a slider position on a
 * logarithmic scale and back. The other formats a factor as a rounded percentage.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace SOControlUI
{
    public class ZoomLogConverter : IValueConverter
    {
        /// <summary>
        /// coef = ln(20)/10, so slider values 0 to 10 span factors from 0.15 to 0.15 × 20 = 3,
        /// matching minZoom and maxZoom.
        /// </summary>
        private static double coef = Math.Log(20) / 10;
        const double minZoom = 0.15;
        const double maxZoom = 3;
        const double maxSlider = 10;

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // A factor of 1 gives ln(1/0.15)/0.2996, which is about 6.33. Results are not clamped,
            // and value must be a boxed double.
            return Math.Log((double)value / minZoom) / coef;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return minZoom * Math.Exp(coef * ((double)value));
            
        }
    }
    public class ZoomStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // 1.234 becomes 123.4, which rounds to "123%". Math.Round rounds midpoints to even, so
            // 0.125 gives "12%".
            return Math.Round(((double)value) * 100).ToString() + "%";
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
