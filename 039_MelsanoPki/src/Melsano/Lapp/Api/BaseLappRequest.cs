/*
 * Base for serialized requests: each instance starts with the license id and licensee copied from
 * PkiInfo.License, and subclasses use the protected helpers to store bytes as Base64 and times as
 * text with an offset.
 */
using System;
using System.Runtime.Serialization;

namespace Melsano.Lapp.Api {
	[DataContract]
	class BaseLappRequest {
		public BaseLappRequest() {
			LicenseInfo = new LicenseInfoModel() {
				Id = Melsano.Pki.Util.PkiInfo.License.Id,
				Licensee = Melsano.Pki.Util.PkiInfo.License.Licensee,
			};
		}

		[DataMember]
		public LicenseInfoModel LicenseInfo { get; set; }

		protected static string ToJson(DateTimeOffset d) {
			// Gives yyyy-MM-ddTHH:mm:ss plus an offset such as +02:00, independent of the current
			// culture.
			return d.ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture);
		}

		protected static string ToJson(byte[] b) {
			if (b == null) {
				return null;
			}
			return Convert.ToBase64String(b);
		}

		protected static DateTimeOffset DateFromJson(string s) {
			DateTimeOffset dt;
			// The TryParse result is ignored, so null or unparseable text returns
			// default(DateTimeOffset) instead of throwing.
			DateTimeOffset.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt);
			return dt;
		}

		protected static byte[] BytesFromJson(string s) {
			if (string.IsNullOrEmpty(s)) {
				return null;
			}
			return Convert.FromBase64String(s);
		}
	}
}
