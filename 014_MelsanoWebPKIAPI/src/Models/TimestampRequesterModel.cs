/*
 * Holds timestamp authority access settings: authentication method, username and password, a
 * certificate thumbprint, and the TSA URL.
 */
using Melsano.Pki.Pades;
using System;

namespace Melsano.WebPKI.API.Models {
    public class TimestampRequesterModel {
        public AuthenticationMethods AuthenticationMethod { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public byte[] CertificateThumbprint { get; set; }
        public String TsaUrl { get; set; }
    }
}
