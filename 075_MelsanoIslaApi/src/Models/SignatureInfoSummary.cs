/*
 * Lighter counterpart to SignatureInfoModel, with digest and thumbprint as plain strings and a
 * position of latitude and longitude only.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Isla.Api.Models
{
    public class SignatureInfoSummary
    {
        #region Properties

        public string CertificateThumbprint { get; set; }
        public string SignatureDigest { get; set; }
        public PositionSummary Position { get; set; }
        #endregion
    }
}
