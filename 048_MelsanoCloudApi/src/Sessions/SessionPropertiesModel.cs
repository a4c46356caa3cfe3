/*
 * Browser and operating system strings, shared by the session post request and the producer
 * connect response.
 */
using System;

namespace Melsano.Cloud.Api.Sessions
{
	public class SessionPropertiesModel
	{
		public string Browser { get; set; }
		public string OperatingSystem { get; set; }
	}
}
