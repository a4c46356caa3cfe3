/*
 * HTTP API for certificate authorities: listing, creating from an existing or uploaded
 * certificate, issuing new roots, updating, deleting, switching activation, and serving
 * certificates and chains. Most actions load the CA or key through BusinessService or KeyService
 * first, then check the caller's permission on that entity. For creation, that check is made on
 * the key's subscription. Three file endpoints use access tickets instead of a user permission
 * check. GetContentDownloadLink authorizes the caller and returns a link to the ticket-protected
 * cert-content route, so the two routes must stay in step.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CAs;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Permissions = Melsano.Amplia.Api.Permissions;

namespace Melsano.Amplia.Site.Controllers;

[DocumentedApi]
[Route("api/cas")]
public class CAsController(
    BusinessService businessService,
    KeyService keyService,
    IAuthorizationService authService,
    IDownloadLinkProvider downloadLinkProvider,
    ICACertificateStore caCertificateStore,
    ModelConverter modelConverter,
    BlobStorage blobStorage) : BusinessController(businessService)
{
    [HttpGet]
    [RequirePermission(Permissions.CAsManageAll)]
    public async Task<IEnumerable<CASummary>> List()
    {
        var cas = await BusinessService.GetCAsAsync();
        return cas.Select(ca => modelConverter.ToSummary(ca));
    }

    [HttpPost]
    public async Task<CAModel> Post([FromBody] CreateCARequest request)
    {
        var key = await keyService.GetKeyAsync(request.KeyId);
        // Creation is authorized against the subscription of the chosen key, so a caller needs the
        // create permission where the key lives.
        await authService.RequirePermissionAsync(User, key.SubscriptionSpecifier, Permissions.CAsCreateNew);

        Entities.Certificate? certificate = null;
        byte[]? certificateContent = null;
        // The certificate source is picked in order: a stored certificate by id, then an uploaded
        // blob from the Uploads folder, then raw bytes in the request. If CertificateId and
        // CertificateContent are both set, the content is ignored; if none are set, both stay
        // null.
        if (request.CertificateId != null)
            certificate = await BusinessService.GetCertificateAsync(request.CertificateId.Value);
        else if (request.ExternalCertificate != null)
            certificateContent = await blobStorage.GetAsync(BlobStorageFolders.Uploads, request.ExternalCertificate.Id);
        else
            certificateContent = request.CertificateContent;

        var ca =  await BusinessService.CreateCAAsync(request.Name, key, certificate, certificateContent, request.Kind);

        return await BusinessService.GetModelAsync(ca);
    }
    
    [HttpGet("{id}")]
    public async Task<CAModel> Get(Guid id, bool fillContent = false)
    {
        var ca = await BusinessService.GetCAAsync(id);
        await authService.RequirePermissionAsync(User, ca, Permissions.CAsManageAll);
        // fillContent defaults to false, so the model holds no content unless the caller asks for
        // it.
        return await BusinessService.GetModelAsync(ca, fillContent);
    }
    
    [HttpGet("{id}/certificate-chain")]
    public async Task<GetCertificateChainResponse> GetCACertificateChain(Guid id)
    {
        var ca = await BusinessService.GetCAAsync(id);
        await authService.RequirePermissionAsync(User, ca, Permissions.CAsManageAll);
        return await BusinessService.GetCACertificateChainAsync(ca);
    }
    
    /// <summary>
    /// No user permission check here; access depends only on the access ticket attribute.
    /// </summary>
    [AuthorizeByAccessTicket]
    [HttpGet("/api/certificate-chain-items/{id}")]
    public async Task<IActionResult> GetCACertificateChainItem(Guid id, [FromQuery] bool preview = true)
    {
        var certificateChainItem = await BusinessService.GetCACertificateChainItemAsync(id);
        var file = await BusinessService.GetCACertificateChainItemFileAsync(certificateChainItem);
        // With preview true, no download name is given, so the file is not sent as an attachment.
        // With preview false, Item3 becomes the download file name.
        return preview ? File(file.Item1, file.Item2) : File(file.Item1, file.Item2, file.Item3);
    }
    
    [AuthorizeByAccessTicket]
    [HttpGet("{id}/certificate-chain-file")]
    public async Task<IActionResult> GetCACertificateChainFile(Guid id)
    {
        // The chain comes from the CA certificate store by id with no entity lookup. For id X, it
        // is served as PKCS#7 with file name "X.p7b".
        var chainFileContent = await caCertificateStore.GetChainAsync(id);
        var fileName = $"{id}.p7b";
        return File(chainFileContent, "application/pkcs7-mime", fileName);
    }

    [HttpPut("{id}")]
    public async Task<CAModel> Put(Guid id, [FromBody] UpdateCARequest request)
    {
        var ca = await BusinessService.GetCAAsync(id);
        await authService.RequirePermissionAsync(User, ca, Permissions.CAsUpdate);

        ca = await BusinessService.UpdateCAAsync(ca, request);

        return await BusinessService.GetModelAsync(ca);
    }

    [HttpDelete("{id}")]
    public async Task Delete(Guid id)
    {
        var ca = await BusinessService.GetCAAsync(id);
        await authService.RequirePermissionAsync(User, ca, Permissions.CAsDelete);

        await BusinessService.DeleteCAAsync(ca);
    }

    [HttpPost("{id}/activation-state")]
    public async Task UpdateActivationState(Guid id, [FromBody] CAActivationStateModel state)
    {
        var ca = await BusinessService.GetCAAsync(id);
        await authService.RequirePermissionAsync(User, ca, Permissions.CAsUpdate);

        // Only real state changes are accepted: activating an active CA, or deactivating an
        // inactive one, fails with CAActivationStateInvalid.
        if (state.IsActive)
        {
            if (ca.IsActive)
                throw new ApiException(ErrorCodes.CAActivationStateInvalid, "The CA is already active");

            await BusinessService.ActivateCAAsync(ca);
        }
        else
        {
            if (!ca.IsActive)
                throw new ApiException(ErrorCodes.CAActivationStateInvalid, "The CA is not active");

            await BusinessService.DeactivateCAAsync(ca);
        }
    }

    [HttpPost("/api/root-cas")]
    public async Task<CAModel> IssueRootCA([FromBody] IssueRootCARequest request)
    {
        var key = await keyService.GetKeyAsync(request.KeyId);
        await authService.RequirePermissionAsync(User, key.SubscriptionSpecifier, Permissions.CAsIssueNewRoot);

        // DigestAlgorithm is optional; when it is absent, the null-conditional passes null to
        // IssueRootCAAsync. The model is returned with its content filled.
        var ca = await BusinessService.IssueRootCAAsync(request.Name, key, request.Certificate, request.Kind, request.DigestAlgorithm?.ToPki());
        return await BusinessService.GetModelAsync(ca, true);
    }

    [HttpGet("name-availability")]
    public async Task<bool> CheckNameAvailability(string name)
    {
        // There is no per-entity permission check; the answer comes straight from the name lookup.
        return await BusinessService.IsCANameAvailableAsync(name);
    }
    
    [HttpGet("{id}/cert-content-link")]
    public async Task<IActionResult> GetContentDownloadLink(Guid id)
    {
        var ca = await BusinessService.GetCAAsync(id);
        await authService.RequirePermissionAsync(User, ca, Permissions.CAsManageAll);
        // The path must match the cert-content route below, which takes an access ticket instead
        // of this permission check.
        return downloadLinkProvider.GetDownloadLink($"/api/cas/{id}/cert-content");
    }

    [AuthorizeByAccessTicket]
    [HttpGet("{id}/cert-content")]
    public async Task<IActionResult> GetContent(Guid id)
    {
        var cert = await caCertificateStore.GetPKCertificateAsync(id);

        // The PKI certificate's encoded value is sent as application/pkix-cert, with a file name
        // built by Util.
        return File(cert.EncodedValue, "application/pkix-cert", Util.GetCertificateFileName(cert));
    }
}
