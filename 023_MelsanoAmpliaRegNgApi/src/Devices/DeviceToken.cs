/*
 * Round-trips a device token as JSON with short keys, "d" for the device id and "e" for the
 * expiry. Unlike DeviceAuthenticationState, ExpiresOn goes through Newtonsoft's own DateTimeOffset
 * handling rather than ticks, so its offset is kept.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceToken
    {
        [Newtonsoft.Json.JsonProperty("d")]
        public Guid DeviceId { get; set; }

        [Newtonsoft.Json.JsonProperty("e")]
        public DateTimeOffset ExpiresOn { get; set; }

        public string Serialize()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        public static DeviceToken Deserialize(string s)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceToken>(s);
        }
    }
}
