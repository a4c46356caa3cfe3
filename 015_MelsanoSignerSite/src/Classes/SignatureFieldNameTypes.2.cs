/*
 * Signature field name types, each mapped by a Code attribute to a short string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Site.Classes
{
    public enum SignatureFieldNameTypes
    {
        [Code("ElecTs")]
        ElectronicTimestamp,
        [Code("ElecSsg")]
        ElectronicSelfSignedCertificate
    }
}
