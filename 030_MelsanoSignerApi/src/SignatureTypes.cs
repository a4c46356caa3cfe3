using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// None is zero and has its own code, so default(SignatureTypes) is None.
    /// </summary>
    public enum SignatureTypes
    {
        [Code("NONE")]
        None,

        [Code("SIMP")]
        Simple,

        [Code("ADV")]
        Advanced,

        [Code("QFD")]
        Qualified,
        // Members the site uses that this version lacked (values appended).
        Manifest = 4,
        ICPBrasil = 5,
        Cades = 6,
        CadesAndPades = 7,
        ElectronicSignature = 8,
        DigitalSignature = 9,
        ICP_BRASIL = 10,
        CosignedDocument = 11,
        Approval = 12,
        OnlyElectronic = 13,
        OnlyIcp = 14,
        NotDefined = 15,
        Undefined = 16,
        Unknown = 17,
        CertificateSignature = 18

    }
}
