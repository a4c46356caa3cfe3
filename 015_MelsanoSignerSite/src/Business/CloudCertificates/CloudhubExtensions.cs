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
            case Pki.BrazilTrustServices.TrustServiceSessionTypes.SingleSignature: return TrustServiceSessionTypes.SingleSignature;
            case Pki.BrazilTrustServices.TrustServiceSessionTypes.MultiSignature: return TrustServiceSessionTypes.MultiSignature;
            case Pki.BrazilTrustServices.TrustServiceSessionTypes.SignatureSession: return TrustServiceSessionTypes.SignatureSession;
            case Pki.BrazilTrustServices.TrustServiceSessionTypes.AuthenticationSession: return TrustServiceSessionTypes.AuthenticationSession;
            default: throw new NotSupportedException($"The trust service session type '{type}' has no Cloudhub equivalent.");
        }
    }

    /// <summary>
    /// Maps the "is the informed identifier a company's one?" signer flag to Cloudhub's identifier type enum used to
    /// filter the certificate provider list.
    /// </summary>
    public static Cloudhub.Api.IdentifierTypes ToCloudhubIdentifierType(bool identifierIsCompany) {
        // There are only two outcomes: true gives CNPJ and false gives CPF, with no value for an
        // unknown identifier kind.
        return identifierIsCompany ? Cloudhub.Api.IdentifierTypes.CNPJ : Cloudhub.Api.IdentifierTypes.CPF;
    }
}
