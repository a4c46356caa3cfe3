/*
 * Result of a certificate-issue QR code: the resolved API endpoint from the base class plus the
 * secret taken from the code's single argument.
 */
using System;

namespace Melsano.Amplia.Api.QRCodes
{
    public class CertificateIssueQRCodeData : QRCodeData
    {
        public override QRCodeTypes QRCodeType => QRCodeTypes.CertificateIssue;

        public string Secret { get; private set; }

        public CertificateIssueQRCodeData(Uri apiEndpoint, string secret) : base(apiEndpoint)
        {
            this.Secret = secret;
        }
    }
}
