/*
 * Request message that adds a HasResponse flag, plus a result that reports SentToDevice.
 */
namespace Melsano.Cloud.Api.Models
{
	public class RequestMessageModel : MessageModel
	{
		public bool HasResponse { get; set; }
	}

	public class RequestResultModel
	{
		public bool SentToDevice { get; set; }
	}
}
