/*
 * Request and response pair: a StreamId with an int Offset goes in, a single string Buffer comes
 * out.
 */
namespace Melsano.WebPki.CommonApi {
	public class ReadBufferedResponseRequest {
		public ReadBufferedResponseRequest() { }

		public string StreamId { get; set; }

		public int Offset { get; set; }
	}

	public class ReadBufferedResponseResponse {
		public ReadBufferedResponseResponse() { }

		public string Buffer { get; set; }
	}
}
