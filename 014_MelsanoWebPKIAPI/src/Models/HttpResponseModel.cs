using System.Collections.Generic;

namespace Melsano.WebPKI.API.Models {
	/// <summary>
	/// Status is the text of the status line and StatusCode is its number.
	/// </summary>
	public class HttpResponseModel {
		public byte[] Content { get; set; }
		public Dictionary<string, string> Headers { get; set; }
		public int StatusCode { get; set; }
		public string Status { get; set; }

	}
}
