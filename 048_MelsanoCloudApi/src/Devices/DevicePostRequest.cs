/*
 * Request body for posting a device, carrying only a FirebaseId string.
 */
namespace Melsano.Cloud.Api.Devices
{
	public class DevicePostRequest
	{
		public string FirebaseId { get; set; }
	}
}
