/*
 * Constant names of the HTTP headers that carry device, biometric and certificate tokens and a
 * time zone.
 */
using System;

namespace Melsano.AmpliaRegNg.Api
{
    public static class HeaderNames
    {
        public const string DeviceToken = "Device-Token";

        public const string BiometricToken = "Biometric-Token";

        public const string CertificateToken = "Certificate-Token";

        public const string TimeZone = "X-Time-Zone";
    }
}
