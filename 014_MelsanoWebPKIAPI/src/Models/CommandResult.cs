using Newtonsoft.Json;

namespace Melsano.WebPki.CommonApi {
	/// <summary>
	/// Represents the response for a command executed
	/// </summary>
	public class CommandResult {
		/// <summary>
		/// Informs if the command execution finished successfully
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Reponse object in case of success
		/// </summary>
		[JsonProperty(ItemIsReference = false)]
		public object Response { get; set; }

		/// <summary>
		/// Exception object in case of error
		/// </summary>
		[JsonProperty(ItemIsReference = false)]
		public ExceptionModel Exception { get; set; }

		/// <summary>
		/// The RequestId from the request
		/// </summary>
		public string RequestId { get; set; }

		/// <summary>
		/// Set when the response was too long for one message and was kept to be read in parts
		/// (readBufferedResponse): the stream id and the length of the kept response.
		/// </summary>
		public string StreamId { get; set; }

		public int StreamLength { get; set; }
	}
}
