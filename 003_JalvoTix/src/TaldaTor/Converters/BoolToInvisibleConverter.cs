/*
 * Maps true to Hidden, which keeps the layout space, and false, null or any other value to
 * Visible.
 */
using System;
using System.Globalization;
using System.Windows;

namespace TaldaTor.Converters
{
	class BoolToInvisibleConverter : OneWayConverter<BoolToInvisibleConverter>
	{
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            if (value as bool? == true)
			{
				return Visibility.Hidden;
			}

			return Visibility.Visible;
		}
	}
}
