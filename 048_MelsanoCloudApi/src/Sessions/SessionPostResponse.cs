/*
 * Session creation response giving the session id both as a Guid and as a byte array.
 */
using System;

namespace Melsano.Cloud.Api.Sessions
{
	public class SessionPostResponse
	{
		public Guid SessionId { get; set; }
		public byte[] SessionIdRaw { get; set; }
	}
}
