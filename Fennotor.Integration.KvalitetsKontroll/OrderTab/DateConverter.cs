using System;
using System.Windows;
using System.Windows.Data;

namespace Fennotor.Integration.KvalitetsKontroll.OrderTab
{
	/// <summary>
	/// Shows dates in grid cells and turns edited cell text back into dates; a missing date is
	/// shown as the "--/--/----" placeholder.
	/// </summary>
	public class DateConverter : IValueConverter
	{
		public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				string format = "yyyyMMddHHmmss";
				DateTime defaultDate = DateTime.ParseExact("19900101000000", format, null);
				// A stored 1990-01-01 00:00:00 counts as no date and is shown as the placeholder.
				if (value is DateTime && (DateTime)value == defaultDate)
				{
					return "--/--/----";
				}

				DateTime v;
				// Any value whose text parses as a date is accepted; a null value or text that
				// does not parse falls through to the placeholder.
				if (value != null && DateTime.TryParse(value.ToString(), out v))
				{
					if (v != DateTime.MinValue)
					{
						return v;
					}
					else
					{
						return "--/--/----";
					}
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show("KK DateConverter Convert + \n " + ex.Message);
			}
			return "--/--/----";
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				string format = "yyyyMMddHHmmss";
				DateTime defaultDate = DateTime.ParseExact("19900101000000", format, null);
				if (value is DateTime && (DateTime)value == defaultDate)
				{
					return DateTime.MinValue;
				}

				// The placeholder and a null value map back to DateTime.MinValue, which Convert
				// shows as the placeholder again.
				if (value == null || value.ToString() == "--/--/----")
				{
					return DateTime.MinValue;
				}

				DateTime v;
				if (DateTime.TryParse(value.ToString(), out v))
				{
					return v;
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show("KK DateConverter ConvertBack + \n " + ex.Message);
			}
			return DateTime.MinValue;
		}
	}
}
