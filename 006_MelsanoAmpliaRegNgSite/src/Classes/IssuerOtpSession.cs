/*
 * Carries an order ID and an integer OTP on top of ApiSession, and rebuilds itself from a JSON
 * string with Newtonsoft.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes {
	public class IssuerOtpSession : ApiSession {
		public Guid OrderId { get; set; }

		public int OtpCocde { get; set; }

		public static new IssuerOtpSession Deserialize(string serialized) {
			return JsonConvert.DeserializeObject<IssuerOtpSession>(serialized);
		}

		public IssuerOtpSession() : base() {
		}

	}
}
