using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Certificates
{
    /// <summary>
    /// An attribute certificate of a signer: its issuer and the details it holds.
    /// </summary>
    public class AttributeCertificateInfoModel
    {
        public string Issuer { get; set; }
        public string Details { get; set; }
    }
}
