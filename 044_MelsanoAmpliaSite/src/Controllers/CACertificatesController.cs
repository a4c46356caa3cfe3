/*
 * HTTP API for certificates issued by a CA: issuing one from a CA, listing all of them, and
 * reading one with its associated CA. Issue and Get load the entity through BusinessService first
 * and then check the caller's permission on that loaded entity. List is guarded only by its
 * attribute. ModelConverter joins the stored record, the PKI certificate and the optional
 * associated CA into one model.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CACertificates;
using Melsano.Amplia.Api.CAs;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

[DocumentedApi]
[Route("api/ca-certificates")]
public class CACertificatesController(
    BusinessService businessService,
    KeyService keyService,
    IAuthorizationService authService,
    ICertificateStore certificateStore,
    ModelConverter modelConverter) : BusinessController(businessService)
{
    [HttpPost]
    public async Task<CACertificateModel> Issue([FromBody] IssueCACertificateRequest request)
    {
        var ca = await BusinessService.GetCAAsync(request.CAId);

        // Permission is checked on the CA before any signing key is loaded.
        await authService.RequirePermissionAsync(User, ca, Permissions.CAIssueCertificates);

        Entities.SigningKey? key = null;

        // KeyId is optional; when it is absent, key stays null and is passed to the issue call as
        // null.
        if (request.KeyId.HasValue)
        {
            key = await keyService.GetKeyAsync(request.KeyId.Value);
            await authService.RequirePermissionAsync(User, key, Permissions.SigningKeyUse);
            // The chosen key has to belong to the same subscription as the CA's own key, or the
            // request fails with CAandKeyNotSameSubscription.
            if (key.SubscriptionId != ca.Key.SubscriptionId)
                throw new ApiException(ErrorCodes.CAandKeyNotSameSubscription, "The specified key is from a different subscription than the specified CA");
        }

        // The result pairs the stored record with its PKI certificate. The model has no associated
        // CA and always has its content filled.
        var (caCert, cert) = await BusinessService.IssueCACertificateAsync(ca, key, request.Csr, request.Certificate);
        return modelConverter.ToModelCA(caCert, null, cert, true);
    }

    /// <summary>
    /// Checked by the attribute, with no per-entity check, so only holders of the broad manage-all
    /// permission can list.
    /// </summary>
    [HttpGet]
    [RequirePermission(Permissions.CACertificatesManageAll)]
    public async Task<IEnumerable<CACertificateSummary>> List()
    {
        return await BusinessService.GetCACertificatesAsync();
    }

    [HttpGet("{id}")]
    public async Task<CACertificateModel> Get(Guid id, bool fillContent = false)
    {
        var cert = await BusinessService.GetCertificateAsync(id);
        await authService.RequirePermissionAsync(User, cert, Permissions.CACertificatesManageAll);

        // The certificate's PKI form is read from the certificate store, separately from its
        // associated CA. fillContent defaults to false and is passed on to the converter
        // unchanged.
        var associatedCA = await BusinessService.GetCAAssociatedToCertificateAsync(cert);

        var pkiCert = await certificateStore.GetPKCertificateAsync(cert);

        return modelConverter.ToModelCA(cert, associatedCA, pkiCert, fillContent);
    }
}
