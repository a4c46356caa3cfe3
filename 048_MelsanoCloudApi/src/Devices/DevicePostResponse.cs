/*
 * Response body for posting a device, which returns its Id as a string.
 */
namespace Melsano.Cloud.Api.Devices
{
	public class DevicePostResponse
	{
		public string Id { get; set; }
	}
}
