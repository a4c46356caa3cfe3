/*
 * Creation result adding a nullable id for the new certificate type.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeCreateResponse : CertificateTypeBaseResponse
    {
        public Guid? Id { get; set; }
    }
}
