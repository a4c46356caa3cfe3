namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Day arithmetic on dates (document expiration times). Written from their callers.
/// </summary>
public static class DateTimeExtensions
{
	/// <summary>
	/// The same day at the given time of day.
	/// </summary>
	public static DateTime SetTime(this DateTime date, int hours, int minutes, int seconds)
		=> new(date.Year, date.Month, date.Day, hours, minutes, seconds, date.Kind);

	/// <summary>
	/// The last instant of the same day.
	/// </summary>
	public static DateTime ToEndOfDay(this DateTime date)
		=> date.Date.AddDays(1).AddTicks(-1);
}
