/*
 * Carries an HTTP response: body bytes, headers as string pairs, and numeric and text status.
 */
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
	public class HttpResponseModel {
		public byte[] Content { get; set; }
		public Dictionary<string, string> Headers { get; set; }
		public int StatusCode { get; set; }
		public string Status { get; set; }

	}
}
