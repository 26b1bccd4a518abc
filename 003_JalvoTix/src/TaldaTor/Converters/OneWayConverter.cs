/*
 * Base for XAML converters usable directly as markup extensions. ProvideValue hands out one shared
 * instance per converter type, and ConvertBack throws, so they suit only one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace TaldaTor.Converters
{

	public abstract class OneWayConverter<T> : MarkupExtension, IValueConverter where T : OneWayConverter<T>, new()
	{
		private static T _instance;

		
		public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

		
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
		
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return _instance ?? (_instance = new T());
		}
	}
}
