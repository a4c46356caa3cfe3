/*
 * Session payload pairing an order id with the OTP purpose, restored from JSON by Deserialize.
 */
using Melsano.AmpliaRegNg.Api;
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class OtpSession : ApiSession
{
	public Guid OrderId { get; set; }

	public OtpPurposes Purpose { get; set; }

	public static OtpSession Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<OtpSession>(serialized);
	}
}
