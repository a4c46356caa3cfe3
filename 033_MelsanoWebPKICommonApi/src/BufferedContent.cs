namespace Melsano.WebPki.CommonApi {
	// Request/response models of the buffered-content commands ("readBufferedContent",
	// "finishBufferedContent"), written from their callers in the native hosts.
	public class ReadBufferedContentRequest {
		public string StreamId { get; set; }

		public int Offset { get; set; }
	}

	public class ReadBufferedContentResponse {
		public byte[] Buffer { get; set; }

		public int Written { get; set; }
	}

	public class FinishBufferedContentRequest {
		public string StreamId { get; set; }
	}

	public class FinishBufferedContentResponse {
	}
}
