using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Melsano.Xam.Common
{
	/// <summary>True when the bound string has text (App.xaml's StringNotEmpty).</summary>
	public class StringIsNotEmptyConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
	}

	/// <summary>Negates a bound bool (App.xaml's Not).</summary>
	public class BoolNotConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
	}

	/// <summary>True when the bound collection is null or has no items (App.xaml's CollectionIsEmpty).</summary>
	public class CollectionIsEmptyConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is IEnumerable items && items.GetEnumerator().MoveNext());

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
	}
}
