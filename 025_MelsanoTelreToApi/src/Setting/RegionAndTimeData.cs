/*
 * Region input with a nullable date format and string ids for time zone and culture.
 */
namespace Melsano.TelreTo.Api.Setting
{
	public class RegionAndTimeData
	{
		public DateFormats? DateFormat { get; set; }
		public string TimeZoneId { get; set; }
		public string CultureId { get; set; }
	}
}
