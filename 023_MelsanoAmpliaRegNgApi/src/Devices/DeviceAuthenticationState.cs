/*
 * Round-trips device authentication state as compact JSON. The nonce is written under "n"
 * (Newtonsoft turns the byte array into base64) and the expiry under "exp" as UTC ticks. ExpiresOn
 * itself is ignored, so the expiry is written only once, and Deserialize restores it through the
 * ticks setter.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceAuthenticationState
    {
        [JsonProperty("n")]
        public byte[] Nonce { get; set; }

        [JsonIgnore]
        public DateTimeOffset ExpiresOn { get; set; }

        /// <summary>
        /// The getter reads UtcTicks and the setter rebuilds the value at zero offset, so the
        /// instant survives a round trip but its offset does not. For example, 12:00 at +02:00 is
        /// written as the ticks for 10:00 UTC and read back as 10:00 +00:00.
        /// </summary>
        [JsonProperty("exp")]
        public long ExpiresOnUtcTicks
        {
            get => ExpiresOn.UtcTicks;
            set => ExpiresOn = new DateTimeOffset(value, TimeSpan.Zero);
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static DeviceAuthenticationState Deserialize(string s)
        {
            return JsonConvert.DeserializeObject<DeviceAuthenticationState>(s);
        }
    }
}
