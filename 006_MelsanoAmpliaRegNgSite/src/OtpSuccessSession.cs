/*
 * Session payload for a passed OTP check: the order, the purpose and the normalized destination,
 * restored from JSON by Deserialize.
 */
using System;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site;

public class OtpSuccessSession : ApiSession
{
    public Guid OrderId { get; set; }
    public OtpPurposes Purpose { get; set; }
    public string NormalizedDestination { get; set; }

    public static OtpSuccessSession Deserialize(string serialized)
        => Newtonsoft.Json.JsonConvert.DeserializeObject<OtpSuccessSession>(serialized);
}
