/*
 * Computes a width that shrinks by 10 for each tree level from a bound width, and falls back to
 * 197 when that width is not positive.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace WpfCommonLib
{
	public class LevelToMaxWidthConverter : IMultiValueConverter
	{
		private const int onelevelmargin = 10;
		private const Double defaultWidth = 197;

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{

			// Exactly three values are expected; an unset level or width yields 0.0.
			if (values.Count() != 3 || values[0] == System.Windows.DependencyProperty.UnsetValue || values[1] == System.Windows.DependencyProperty.UnsetValue)
			{
				return 0d;
			}
			int level = (int)values[0];
			Double width = (double)values[1];
			string name = "";
			if(values[2] != null && values[2] != System.Windows.DependencyProperty.UnsetValue)
			{
				name = values[2].ToString();
			}
			if (width <= 0)
			{
				width = defaultWidth;
			}

			// Width 197 at level 3 gives 167; width 20 at level 5 gives -30, which is returned as
			// 30.
			var result = width - level * onelevelmargin;
			if(result < 0)
			{
				return -result;
			}
			return result;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return null;
		}

	}
}
