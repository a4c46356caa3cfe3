/*
 * Defines constant HTTP header names for device, biometric and certificate tokens and the client
 * time zone.
 */
using System;

namespace Melsano.AmpliaRegNg.Api
{
    public static class HeaderNames
    {
        /// <summary>
        /// Const values are copied into callers at compile time, so changing one requires
        /// rebuilding every caller.
        /// </summary>
        public const string DeviceToken = "Device-Token";
        public const string BiometricToken = "Biometric-Token";
        public const string CertificateToken = "Certificate-Token";
        public const string TimeZone = "X-Time-Zone";
    }
}
