/*
 * Producer connect response returning a SessionPropertiesModel of browser and operating system
 * strings.
 */
namespace Melsano.Cloud.Api.Sessions
{
	public class SessionProducerConnectResponse
	{
		public SessionPropertiesModel Properties { get; set; }
	}
}
