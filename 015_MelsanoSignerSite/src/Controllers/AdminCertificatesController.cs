/*
 * Serves admin endpoints for certificates, both behind the EditCertificates permission. Listing
 * reads a paginated, optionally filtered page straight from the certificate repository. Creation
 * goes through CertificateService, and the entity it returns is mapped to an API model with
 * ModelConverter.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Administering certificates endpoint (API).
/// </summary>
[ApiController]
[Route("api/admin/certificates")]
public class AdminCertificatesController(
    BusinessService businessService,
    CertificateRepository certificateRepository,
    CertificateService certificateService,
    ModelConverter mc
    ) : BusinessController(businessService)
{
    /// <summary>
    /// Lists certificates (paginated).
    /// </summary>
    /// <param name="searchParams">A paginated search parameters.</param>
    /// <param name="filter">An optional filter.</param>
    /// <returns></returns>
    [HttpGet]
    [RequirePermission(Permissions.EditCertificates)]
    public async Task<PaginatedSearchResponse<CertificateModel>> AdminList([FromQuery] PaginatedSearchParams searchParams, CertificateFilter? filter)
        => await certificateRepository.ListAsync(searchParams, filter);

    /// <summary>
    /// Creates a new certificate as administrator.
    /// </summary>
    /// <param name="request">The certificate data.</param>
    /// <returns></returns>
    [HttpPost]
    [RequirePermission(Permissions.EditCertificates)]
    public async Task<CertificateModel> AdminPost(CreateCertificateRequest request)
    {
        // Only the Certificate member of the request is passed on, so no other request data is
        // used by this action.
        var cert = await certificateService.AdminCreateCertificateAsync(request.Certificate);

        // The created entity is converted so the response carries the API CertificateModel rather
        // than the entity itself.
        return mc.ToModel(cert);
    }
}
