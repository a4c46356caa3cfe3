/*
 * Exposes one HTTP endpoint family per certificate format under /api/certificates/<segment>. Each
 * class only pairs a CertificateFormats value from its CertificateFormat attribute with a route
 * and a parameters type, then passes its four injected services unchanged to
 * TypedCertificatesController, from which all request handling is inherited. Adding a format means
 * adding a class of the same shape: the attribute, a route, a parameters type and a constructor
 * forwarding the same four services in the same order.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>
/// The format tag and the generic argument below both select the Dalvanex format; the route segment
/// is the format name in lower case.
/// </summary>
[CertificateFormat(CertificateFormats.Dalvanex)]
[Route("/api/certificates/dalvanex")]
public class DalvanexCertificatesController : TypedCertificatesController<DalvanexCertificateParameters>
{
    /// <summary>
    /// The constructor only forwards its services in the order the base constructor takes them;
    /// every controller here repeats this shape, so a change to the base signature has to be made
    /// in each of them.
    /// </summary>
    public DalvanexCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
    {
    }
}

/// <summary>
/// Custom gets its own route and parameters type like the named formats, so it is reached at
/// /api/certificates/custom rather than through a shared route.
/// </summary>
[CertificateFormat(CertificateFormats.Custom)]
[Route("/api/certificates/custom")]
public class CustomCertificatesController : TypedCertificatesController<CustomCertificateParameters>
{
    public CustomCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
    {
    }
}

/// <summary>
/// The route spells PrivateID in kebab case as private-id; clients address the format by that
/// segment, not by the enum name.
/// </summary>
[CertificateFormat(CertificateFormats.PrivateID)]
[Route("/api/certificates/private-id")]
public class PrivateIDCertificatesController : TypedCertificatesController<PrivateIDCertificateParameters>
{
    public PrivateIDCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
    {
    }
}

/// <summary>
/// The route segment here is shorter than the format name. Clients call this format through /cydetor,
/// so renaming the segment breaks them.
/// </summary>
[CertificateFormat(CertificateFormats.EcuadorCydetor)]
[Route("/api/certificates/cydetor")]
public class EcuadorCydetorCertificatesController : TypedCertificatesController<EcuadorCydetorCertificateParameters>
{
    public EcuadorCydetorCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
    {
    }
}

[CertificateFormat(CertificateFormats.Ixnoto)]
[Route("/api/certificates/ixnoto")]
public class IxnotoCertificatesController : TypedCertificatesController<IxnotoCertificateParameters>
{
    public IxnotoCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
    {
    }
}

/// <summary>
/// Multi-word format names such as PkiParaguay and PkiCaboVerde become hyphenated lower-case
/// segments.
/// </summary>
[CertificateFormat(CertificateFormats.PkiParaguay)]
[Route("/api/certificates/pki-paraguay")]
public class PkiParaguayCertificatesController : TypedCertificatesController<PkiParaguayCertificateParameters>
{
    public PkiParaguayCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
    {
    }
}

/// <summary>
/// BRLaboral follows the same pattern, giving br-laboral.
/// </summary>
[CertificateFormat(CertificateFormats.BRLaboral)]
[Route("/api/certificates/br-laboral")]
public class BRLaboralCertificatesController : TypedCertificatesController<BRLaboralCertificateParameters>
{
    public BRLaboralCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
    {
    }
}

[CertificateFormat(CertificateFormats.PkiCaboVerde)]
[Route("/api/certificates/pki-cabo-verde")]
public class PkiCaboVerdeCertificatesController : TypedCertificatesController<PkiCaboVerdeCertificateParameters>
{
    /// <summary>
    /// Nothing is stored in this class; the services go only to the base constructor.
    /// </summary>
    public PkiCaboVerdeCertificatesController(BusinessService businessService, IAuthorizationService auth, ICertificateFormatterProvider certificateFormatterProvider, BlobStorage blobStorage) : base(businessService, auth, certificateFormatterProvider, blobStorage)
    {
    }
}
