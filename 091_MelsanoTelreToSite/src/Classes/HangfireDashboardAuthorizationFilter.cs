using Hangfire.Annotations;
using Hangfire.Dashboard;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.TelreTo.Site.Classes {

    /// <summary>
    /// Authorises access to the hangfire job dashboard.
    /// Authorises if there is a valid download ticket passed in a cookie.
    /// Allows for download tickets to be used to download logs from the dashboard page
    /// </summary>
    public class HangfireDashboardAuthorizationFilter : IDashboardAuthorizationFilter {

        public const string CookieKey = "hangfire_ticket";
        public const string DownloadTicketPath = "/hangfire";

        /// <summary>
        /// Grants access only when a "hangfire_ticket" cookie holds an unexpired ticket issued for
        /// exactly "/hangfire". Any missing piece of the OWIN request denies access.
        /// </summary>
        public bool Authorize([NotNull] DashboardContext context) {
            var owinContext = context as OwinDashboardContext;
            if (owinContext == null) { return false; }
            if (!owinContext.Environment.TryGetValue("owin.RequestHeaders", out var requestHeadersDict)) { return false; }
            if (!(requestHeadersDict is IDictionary<string, string[]> requestHeaders)) { return false; }
            if (!requestHeaders.TryGetValue("Cookie", out var cookies)) { return false; }
            if (!cookies.Any()) { return false; }
            // Only the first Cookie header value is read.
            var cookieStr = cookies[0];
            var cookieList = cookieStr.Split(';').Select(s => s.Trim());  // e.g. key=value; key2=value2 => [key=value, key2=value2]

            foreach (var cookie in cookieList) {
                // Splits at the first '=', so a value that itself contains '=' stays whole.
                var kvpMatch = Regex.Match(cookie, @"^(?<key>.*?)=(?<value>.*)$");
                if (kvpMatch.Success) {
                    string key = kvpMatch.Groups["key"].Value;
                    string value = kvpMatch.Groups["value"].Value;
                    if (key == CookieKey && DownloadTicket.Validate(value) == DownloadTicketPath) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
