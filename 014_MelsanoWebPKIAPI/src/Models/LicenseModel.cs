/*
 * Holds license data: a format number, two domain lists, product level and expiration as strings,
 * plus signature bytes.
 */
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
    public class LicenseModel {
        public int Format { get; set; }
        public List<string> AllowedDomains { get; set; }
        public List<string> HomologDomains{ get; set; }
        public string ProductLevel { get; set; }
        public string Expiration { get; set; }
        public byte[] Signature { get; set; }
    }
}
