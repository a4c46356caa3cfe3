using System;
using Melsano.Cloudhub.Api;

namespace Melsano.Signer.Site.Business.CloudCertificates;

public static class CloudhubExtensions {
    /// <summary>
    /// Each library session type maps to Cloudhub's same-named value. A library value with no case
    /// here throws NotSupportedException instead of being mapped to a wrong type.
    /// </summary>
    public static TrustServiceSessionTypes ToCloudhub(this Pki.BrazilTrustServices.TrustServiceSessionTypes type) {
        switch (type) {
            case Pki.BrazilTrustServices.TrustServiceSessionTypes.Signature: return TrustServiceSessionTypes.Signature;
            case Pki.BrazilTrustServices.TrustServiceSessionTypes.SignaturePf: return TrustServiceSessionTypes.SignaturePf;
            case Pki.BrazilTrustServices.TrustServiceSessionTypes.SignaturePj: return TrustServiceSessionTypes.SignaturePj;
            case Pki.BrazilTrustServices.TrustServiceSessionTypes.Authentication: return TrustServiceSessionTypes.Authentication;
            default: throw new NotSupportedException($"The trust service session type '{type}' has no Cloudhub equivalent.");
        }
    }

    /// <summary>
    /// Maps the "is the informed identifier a company's one?" signer flag to Cloudhub's identifier type enum used to
    /// filter the certificate provider list.
    /// </summary>
    public static Cloudhub.Api.IdentifierTypes ToCloudhubIdentifierType(bool identifierIsCompany) {
        // There are only two outcomes: true gives Cnpj and false gives Cpf, with no value for an
        // unknown identifier kind.
        return identifierIsCompany ? Cloudhub.Api.IdentifierTypes.Cnpj : Cloudhub.Api.IdentifierTypes.Cpf;
    }
}
