/*
 * Holds a fixed, in-memory catalog of built-in signature policies for CAdES, PAdES and XML
 * signatures, and lets callers find one by id. Each entry pairs a policy constant with its
 * signature type and a display name. The ICP-Brasil entries also name the PkiBrazil trust
 * arbitrator, while the others omit that argument. The list is static, so it is built once and
 * shared by every instance. Nothing in this class adds to it or removes from it.
 */
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;
using static Melsano.TelreTo.Api.StandardCadesSignaturePolicies;
using static Melsano.TelreTo.Api.StandardPadesSignaturePolicies;
using static Melsano.TelreTo.Api.StandardXmlSignaturePolicies;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Has no instance state, so any number of instances see the same policies.
/// </summary>
public class SignaturePolicyRepository
{
    // All pre-built signature policies
    private static readonly List<SignaturePolicy> Policies =
    [
        // CAdES


        new SignaturePolicy(CadesBes, SignatureTypes.Cades, "Basic Electronic Signature (CAdES-BES)"),
        new SignaturePolicy(CadesBesWithSigningTimeAndNoCrls, SignatureTypes.Cades, "Basic Electronic Signature (CAdES-BES) with signing-time and no CRLs"),
        new SignaturePolicy(CmsPermissive, SignatureTypes.Cades, "CMS Permissive (for legacy signatures validation purposes only)"),

        new SignaturePolicy(StandardCadesSignaturePolicies.PkiBrazil.AdrBasica, SignatureTypes.Cades, "ICP-Brasil Ref. Básica (CAdES AD-RB)", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardCadesSignaturePolicies.PkiBrazil.AdrTempo, SignatureTypes.Cades, "ICP-Brasil Ref. Tempo (CAdES AD-RT)", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardCadesSignaturePolicies.PkiBrazil.AdrCompleta, SignatureTypes.Cades, "ICP-Brasil Ref. Completa (CAdES AD-RC)", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardCadesSignaturePolicies.PkiBrazil.AdrArquivamento, SignatureTypes.Cades, "ICP-Brasil Ref. Arquivamento (CAdES AD-RA)", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardCadesSignaturePolicies.PkiBrazil.AdrBasicaWithoutCrls, SignatureTypes.Cades, "ICP-Brasil Ref. Básica (CAdES AD-RB) without CRLs", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardCadesSignaturePolicies.PkiBrazil.AdrTempoWithoutCrls, SignatureTypes.Cades, "ICP-Brasil Ref. Tempo (CAdES AD-RT) without CRLs", TrustArbitrators.PkiBrazil),


        // PAdES


        new SignaturePolicy(Basic, SignatureTypes.Pades, "Basic (PAdES-Basic)"),
        new SignaturePolicy(BasicWithoutLtv, SignatureTypes.Pades, "Basic without long-term validation (LTV)"),

        new SignaturePolicy(StandardPadesSignaturePolicies.PkiBrazil.AdrBasica, SignatureTypes.Pades, "ICP-Brasil Ref. Básica (PAdES AD-RB)", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardPadesSignaturePolicies.PkiBrazil.AdrTempo, SignatureTypes.Pades, "ICP-Brasil Ref. Tempo (PAdES AD-RT)", TrustArbitrators.PkiBrazil),

        new SignaturePolicy(StandardPadesSignaturePolicies.PkiBrazil.BasicWithPkiBrazilCerts, SignatureTypes.Pades, "Basic with ICP-Brasil certificates", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardPadesSignaturePolicies.PkiBrazil.PadesTWithPkiBrazilCerts, SignatureTypes.Pades, "PAdES-T with ICP-Brasil certificates", TrustArbitrators.PkiBrazil),

        new SignaturePolicy(AdobeReader, SignatureTypes.Pades, "Adobe Reader"),

        // XMLDSig and XAdES

        new SignaturePolicy(XmlDSigBasic, SignatureTypes.XmlDSig, "Xml Digital Signature (XmlDSig)"),
        new SignaturePolicy(XadesBes, SignatureTypes.XmlDSig, "Basic Electronic Signature (XAdES-BES)"),
        new SignaturePolicy(CodSha1, SignatureTypes.XmlDSig, "Certificación de Origen Digital (COD) using SHA-1"),
        new SignaturePolicy(CodSha256, SignatureTypes.XmlDSig, "Certificación de Origen Digital (COD) using SHA-256"),

        new SignaturePolicy(StandardXmlSignaturePolicies.PkiBrazil.XadesAdrBasica, SignatureTypes.XmlDSig, "ICP-Brasil Ref. Básica (XAdES AD-RB)", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardXmlSignaturePolicies.PkiBrazil.XadesAdrTempo, SignatureTypes.XmlDSig, "ICP-Brasil Ref. Tempo (XAdES AD-RT)", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardXmlSignaturePolicies.PkiBrazil.XadesAdrArquivamento, SignatureTypes.XmlDSig, "ICP-Brasil Ref. Arquivamento (XAdES AD-RA)", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardXmlSignaturePolicies.PkiBrazil.XadesAdrCompleta, SignatureTypes.XmlDSig, "ICP-Brasil Ref. Completa (XAdES AD-RC)", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardXmlSignaturePolicies.PkiBrazil.NFePadraoNacional, SignatureTypes.XmlDSig, "Nota Fiscal Eletrônica (NF-e)", TrustArbitrators.PkiBrazil),
        new SignaturePolicy(StandardXmlSignaturePolicies.PkiBrazil.NFePadraoNacionalSha256, SignatureTypes.XmlDSig, "Nota Fiscal Eletrônica (NF-e) using SHA-256", TrustArbitrators.PkiBrazil)
    ];

    /// <summary>
    /// Linear scan with FirstOrDefault that returns the first entry whose Id equals the given id,
    /// so if two entries shared an Id the later one could never be returned. An unknown id gives
    /// null rather than an exception, leaving the error to the caller, as SignaturePolicyService
    /// does with its own API error.
    /// </summary>
    public SignaturePolicy? Get(Guid id) => Policies.FirstOrDefault(p => p.Id == id);

    /// <summary>
    /// Throws a plain Exception naming the id instead of returning null. Callers that need an API
    /// error code go through SignaturePolicyService.Get, which calls Get and raises ApiException
    /// with SignaturePolicyNotFound.
    /// </summary>
    public SignaturePolicy GetRequired(Guid id) => Get(id) ?? throw new Exception($"Signature policy not found: {id}");
}
