/*
 * Holds one HTTP cookie's attributes and converts them to and from System.Net.Cookie, and to a
 * Set-Cookie style header string. Building from System.Net.Cookie leaves MaxAge and SameSite
 * unset, and ToNet carries no SameSite.
 */
using System;
using System.Text;

namespace Melsano.WebPkiApp.Base.Models
{
    public class CookieModel
    {
        /// <summary>
        /// Quoted literals keep the comma and the GMT suffix fixed. ToString pairs this with en-US
        /// names so the weekday and month read in English under any current culture.
        /// </summary>
        internal static readonly string JSDateFormat = "ddd',' dd MMM yyyy HH:mm:ss 'GMT'";

        public string Name { get; set; }

        public string Value { get; set; }

        public bool Secure { get; set; }

        public bool HttpOnly { get; set; }

        public DateTime? Expires { get; set; }

        public long? MaxAge { get; set; }

        public string Domain { get; set; }

        public string Path { get; set; }

        public string SameSite { get; set; }

        public CookieModel(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public CookieModel(System.Net.Cookie netCookie)
        {
            this.Name = netCookie.Name;
            this.Value = netCookie.Value;
            this.Secure = netCookie.Secure;
            this.HttpOnly = netCookie.HttpOnly;
            // System.Net.Cookie reports DateTime.MinValue when no expiry is set; mapping that to
            // null makes ToString and ToNet skip it.
            this.Expires = netCookie.Expires != DateTime.MinValue ? netCookie.Expires : null;
            this.Domain = netCookie.Domain;
            this.Path = netCookie.Path;
        }

        public System.Net.Cookie ToNet()
        {
            var cookie = new System.Net.Cookie()
            {
                Name = Name,
                Value = Value,
                Domain = Domain,
                HttpOnly = HttpOnly,
                Path = Path,
                Secure = Secure
            };

            if (Expires.HasValue)
            {
                cookie.Expires = Expires.Value;
            }
            else if (MaxAge.HasValue)
            {
                // MaxAge is in seconds, as ToString writes it unchanged as Max-Age; an explicit
                // Expires wins over MaxAge.
                cookie.Expires = DateTime.UtcNow + TimeSpan.FromSeconds(MaxAge.Value);
            }

            return cookie;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // Name and value are written as they are, with no escaping or quoting.
            stringBuilder.Append(Name + "=" + Value);
            if (!string.IsNullOrEmpty(Domain))
                stringBuilder.Append("; Domain=" + Domain);
            // Converted to UTC before formatting, since the format labels the time GMT. When both
            // are set, Expires and Max-Age are both written.
            if (this.Expires.HasValue)
                stringBuilder.Append("; Expires=" + this.Expires.Value.ToUniversalTime().ToString(JSDateFormat, new System.Globalization.CultureInfo("en-US").DateTimeFormat));
            if (MaxAge.HasValue)
                stringBuilder.Append(string.Format("; Max-Age={0}", this.MaxAge.Value));
            if (!string.IsNullOrEmpty(SameSite))
                stringBuilder.Append("; SameSite=" + SameSite);
            if (!string.IsNullOrEmpty(Path))
                stringBuilder.Append("; Path=" + Path);
            if (HttpOnly)
                stringBuilder.Append("; HttpOnly");
            if (Secure)
                stringBuilder.Append("; Secure");

            return stringBuilder.ToString();
        }
    }
}
