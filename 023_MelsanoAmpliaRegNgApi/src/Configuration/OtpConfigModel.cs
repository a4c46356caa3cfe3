/*
 * One Otp setting that pairs a purpose with a length and the allowed delivery methods.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Configuration
{
    public class OtpConfigModel
    {
        public OtpPurposes Purpose { get; set; }

        public int Length { get; set; }

        public List<OtpDeliveryMethods> DeliveryMethods { get; set; }
    }
}
