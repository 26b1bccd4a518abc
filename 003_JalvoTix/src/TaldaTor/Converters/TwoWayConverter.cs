/*
 * Base for XAML converters that work in both directions and can be used as markup extensions;
 * ProvideValue lazily creates and then reuses one instance of the concrete converter type.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace TaldaTor.Converters
{

	public abstract class TwoWayConverter<T> : MarkupExtension, IValueConverter where T : TwoWayConverter<T>, new()
	{
		private static T _instance;

		
		public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

		
		public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);

		
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return _instance ?? (_instance = new T());
		}
	}
}
