/*
 * Binds a ContentPresenter's current height to a margin whose right side is the negative of that
 * height; conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace WpfCommonLib
{
	public class ContentToMarginConverter : IValueConverter
	{
		public ContentToMarginConverter()
		{
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A height of 30 gives Thickness(0, 0, -30, 0).
			return new Thickness( 0, 0, -((ContentPresenter)value).ActualHeight, 0);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

	}
}
