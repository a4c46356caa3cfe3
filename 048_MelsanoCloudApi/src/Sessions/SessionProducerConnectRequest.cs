/*
 * Producer connect request naming a device Guid, a temporary flag and a FirebaseId.
 */
using System;

namespace Melsano.Cloud.Api.Sessions
{
	public class SessionProducerConnectRequest
	{
		public Guid DeviceId { get; set; }
		public bool IsTemporary { get; set; }
		public string FirebaseId { get; set; }
	}
}
