/*
 * Session creation request pairing a connection id with browser and operating system properties.
 */
namespace Melsano.Cloud.Api.Sessions
{
	public class SessionPostRequest
	{
		public string ConnectionId { get; set; }
		public SessionPropertiesModel Properties { get; set; }
	}
}
