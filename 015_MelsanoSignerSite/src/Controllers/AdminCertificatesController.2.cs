/*
 * Serves the admin certificate list and admin certificate creation. Listing passes query-string
 * paging and an optional filter to the repository and returns its paginated response as is.
 * Creation hands only the certificate part of the request to the certificate service, then
 * converts the returned entity into an API model through ModelConverter.
 */
using Microsoft.AspNetCore.Mvc;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Certificate administration; listing requires the admin read permission and creation the admin edit permission.
/// </summary>
[ApiController]
[Route("api/admin/certificates")]
public class AdminCertificatesController : BusinessController
{
    private readonly CertificateRepository certificateRepository;
    private readonly CertificateService certificateService;
    private readonly ModelConverter mc;

    public AdminCertificatesController(
        BusinessService businessService,
        CertificateRepository certificateRepository,
        CertificateService certificateService,
        ModelConverter mc) : base(businessService)
    {
        this.certificateRepository = certificateRepository;
        this.certificateService = certificateService;
        this.mc = mc;
    }

    [HttpGet]
    [RequirePermission(Permissions.CertificateAdminRead)]
    public async Task<PaginatedSearchResponse<CertificateModel>> AdminList(
        [FromQuery] PaginatedSearchParams searchParams, CertificateFilter? filter)
    {
        // A null filter is passed through unchanged, so the repository decides how an absent
        // filter behaves.
        var items = await certificateRepository.ListAsync(searchParams, filter);
        return items;
    }

    [HttpPost]
    [RequirePermission(Permissions.CertificateAdminEdit)]
    public async Task<CertificateModel> AdminPost(CreateCertificateRequest request)
    {
        // Only request.Certificate reaches the service, and no other member of the request is read
        // here.
        var cert = await certificateService.AdminCreateCertificateAsync(request.Certificate);
        // The response is built from the entity the service returned, with null passed as the
        // converter's second argument.
        return mc.ToModel(cert, null);
    }
}
