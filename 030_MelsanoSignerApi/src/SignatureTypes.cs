/*
 * Signature types, each tied to a short code by the Code attribute. The first four take implicit
 * values, from None 0 to Qualified 3. The rest are pinned explicitly, from Manifest 4 to
 * CertificateSignature 18, so moving those lines leaves their values unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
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
        [Melsano.DataAnnotations.Code("MAN")]
        Manifest = 4,
        [Melsano.DataAnnotations.Code("IBR")]
        ICPBrasil = 5,
        [Melsano.DataAnnotations.Code("CAD")]
        Cades = 6,
        [Melsano.DataAnnotations.Code("CAP")]
        CadesAndPades = 7,
        [Melsano.DataAnnotations.Code("ESI")]
        ElectronicSignature = 8,
        [Melsano.DataAnnotations.Code("DSI")]
        DigitalSignature = 9,
        /// <summary>
        /// ICP_BRASIL (10, code ICP) is a distinct value from ICPBrasil (5, code IBR), so the two
        /// never compare equal.
        /// </summary>
        [Melsano.DataAnnotations.Code("ICP")]
        ICP_BRASIL = 10,
        [Melsano.DataAnnotations.Code("CDO")]
        CosignedDocument = 11,
        [Melsano.DataAnnotations.Code("APP")]
        Approval = 12,
        [Melsano.DataAnnotations.Code("OEL")]
        OnlyElectronic = 13,
        [Melsano.DataAnnotations.Code("OIC")]
        OnlyIcp = 14,
        /// <summary>
        /// NotDefined 15, Undefined 16 and Unknown 17 are separate values with separate codes, not
        /// aliases of None.
        /// </summary>
        [Melsano.DataAnnotations.Code("NDE")]
        NotDefined = 15,
        [Melsano.DataAnnotations.Code("UND")]
        Undefined = 16,
        [Melsano.DataAnnotations.Code("UNK")]
        Unknown = 17,
        [Melsano.DataAnnotations.Code("CSI")]
        CertificateSignature = 18

    }
}
