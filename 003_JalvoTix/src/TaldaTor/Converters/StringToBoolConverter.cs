/*
 * Converts "true" or "false" in any letter case to a bool and back. Empty or other text yields
 * DependencyProperty.UnsetValue, which ParameterApplier treats as a failure. Back-conversion
 * returns null for a null value.
 */
using System;
using System.Globalization;
using System.Windows;

namespace TaldaTor.Converters
{
	public class StringToBoolConverter : TwoWayConverter<StringToBoolConverter>
	{
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var text = value as string;
			if (string.IsNullOrEmpty(text))
			{
				return DependencyProperty.UnsetValue;
			}

			switch (text.ToLower())
			{
				case "true":
					return true;
				case "false":
					return false;
				default:
					return DependencyProperty.UnsetValue;
			}
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var boolVal = (bool?)value;
			if (!boolVal.HasValue)
			{
				return null;
			}

			return (bool)boolVal ? "true" : "false";
		}
	}
}
