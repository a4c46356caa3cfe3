using Newtonsoft.Json;

namespace Melsano.WebPKI.API.Models {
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
	}
}
