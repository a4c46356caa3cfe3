/*
 * Error payload that Newtonsoft.Json serializes under the lowercase names code and message. The
 * constructors fill Code either from an ErrorCode enum name or from raw text.
 */
using Newtonsoft.Json;

namespace Melsano.Cloud.Api.Models
{
	public class ErrorModel
	{
		[JsonProperty("code")]
		public string Code { get; set; }
		[JsonProperty("message")]
		public string Message { get; set; }

		public ErrorModel() { }
		public ErrorModel(ErrorCode code)
		{
			Code = code.ToString();
		}
		public ErrorModel(ErrorCode code, string message)
		{
			Code = code.ToString();
			Message = message;
		}
		public ErrorModel(string code, string message)
		{
			Code = code;
			Message = message;
		}

		/// <summary>
		/// Produces text such as "Error: code SessionNotFound message x". A null Message prints as
		/// empty.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Error: code {0} message {1}", Code, Message);
		}
	}
}
