/*
 * Turns a relative image name into a full path under the assembly folder, giving null if no file
 * exists there and an empty string for values that are not text.
 */
using TaldaTor.Toolbox.Revit.Managed;
using System;
using System.Globalization;
using System.IO;

namespace TaldaTor.Converters
{
	public class PreviewImageConverter : OneWayConverter<PreviewImageConverter>
	{
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            if (value is string text)
			{
				var path = Path.Combine(ManagedUtils.GetAssemblyDirectory(), text);
				if (!File.Exists(path))
				{
					return null;
				}
				return path;
			}

			return string.Empty;
		}
	}
}
