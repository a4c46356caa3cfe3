/*
 * Error codes whose names ErrorModel stores as its Code text.
 */
namespace Melsano.Cloud.Api
{
	public enum ErrorCode
	{
		Unknown,
		SessionNotFound,
		DeviceNotFound,
		InvalidFirebaseId,
		SessionExpired,
		DiagTicketNotFound
	}
}
