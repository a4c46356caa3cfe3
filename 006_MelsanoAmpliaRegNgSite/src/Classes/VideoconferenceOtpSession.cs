/*
 * Session for a videoconference OTP step, holding an order ID, a videoconference number and an
 * optional code, and restored from JSON.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes {
	public class VideoconferenceOtpSession : ApiSession {
		public Guid OrderId { get; set; }

		public string VideoconferenceNumber { get; set; }

		/// <summary>
		/// Nullable, so a missing or null JSON value yields null rather than zero.
		/// </summary>
		public int? OtpCode { get; set; }

		public static new VideoconferenceOtpSession Deserialize(string serialized) {
			return JsonConvert.DeserializeObject<VideoconferenceOtpSession>(serialized);
		}

        public VideoconferenceOtpSession() : base() {
        }

    }
}
