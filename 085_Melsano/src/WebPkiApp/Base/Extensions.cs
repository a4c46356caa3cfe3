using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.WebPkiApp.Base.Models;

namespace Melsano.WebPkiApp.Base
{
	/// <summary>
	/// Generic extensions for this app.
	/// </summary>
	static class Extensions
	{
		/// <summary>
		/// Enum.Parse throws if Browser does not match any Browsers name, ignoring case; new Guid
		/// throws on a malformed Guid.
		/// </summary>
		public static ComputerItem ToViewModel(this Database.Session session) => new ComputerItem
		{
			Id = session.Id,
			Guid = new Guid(session.Guid),
			OperatingSystem = session.OperatingSystem,
			Browser = (Models.Browsers)Enum.Parse(typeof(Models.Browsers), session.Browser, true),
			LastActivityDate = new DateTimeOffset(session.UpdateDateUtc, TimeSpan.Zero),
			LastActivity = $"{WebPkiAppConnector.Resources.LastActivity} {ToShortDateHourString(TimeZoneInfo.ConvertTimeFromUtc(session.UpdateDateUtc, TimeZoneInfo.Local))}",
		};

		/// <summary>
		/// Join all cookies in a string formatted to be passed as a URLRequest cookie header
		/// </summary>
		public static string ToCookieString(this IEnumerable<CookieModel> cookies) => string.Join("; ", cookies);

		/// <summary>
		/// Converts a date to a short date and hour string on the current culture.
		/// </summary>
		/// <param name="date">The date to convert.</param>
		/// <returns></returns>
		private static string ToShortDateHourString(DateTime date) 
			=> $"{date.ToString("d").Replace(date.Year.ToString(), date.ToString("yy"))} {date:t}";
	}
}
