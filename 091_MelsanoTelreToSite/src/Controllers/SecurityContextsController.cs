/*
 * Lists, creates, reads, updates and deletes security contexts, all under the
 * ManageSecurityContexts permission. List and create check it through the attribute. Read, update
 * and delete first load the entity by id and then check the permission against that entity, since
 * its scope is only known once it is loaded. Create and update return a
 * SecurityContextOperationResult: tryHandleException maps known domain failures to a Failure value
 * inside an exception filter, and any other exception propagates.
 */
using System;
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.ClientAppApi.SearchParams;
using Melsano.TelreTo.Site.ClientAppApi.SecurityContexts;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

[ApiController]
[Route("api/security-contexts")]
public class SecurityContextsController : ControllerBase
{
    private SecurityContextService securityContextService;
    private ScopedModelConverter scopedModelConverter;
    private IAuthorizationService authService;
    private RequestContext requestContext;

    public SecurityContextsController(SecurityContextService securityContextService,
        ScopedModelConverter scopedModelConverter, IAuthorizationService authService, RequestContext requestContext)
    {
        this.securityContextService = securityContextService;
        this.scopedModelConverter = scopedModelConverter;
        this.authService = authService;
        this.requestContext = requestContext;
    }

    [RequirePermission(Permissions.ManageSecurityContexts)]
    [HttpGet]
    public async Task<PaginatedSearchResponse<SecurityContextSummary>> GetSecurityContexts(
        [FromQuery] PaginatedSearchByDateParams searchParams)
    {
        return await securityContextService.ListAsync(searchParams);
    }

    [RequirePermission(Permissions.ManageSecurityContexts)]
    [HttpPost]
    public async Task<SecurityContextOperationResult> CreateSecurityContext(SecurityContextData request)
    {
        // The `when` filter runs tryHandleException before the stack unwinds, so an unmapped
        // exception passes through this catch untouched.
        try
        {
            var securityContext = await securityContextService.CreateAsync(request);

            return new SecurityContextOperationResult { Success = true, Model = await scopedModelConverter.ToFullModelAsync(securityContext) };

        }
        catch (Exception ex) when (tryHandleException(ex, out var result))
        {
            return result;
        }
    }


    [HttpGet("{id}")]
    public async Task<SecurityContextModel> Get(Guid id)
    {
        var securityContext = await securityContextService.GetAsync(id);
        // A root context has no subscription of its own to check against, so the permission is
        // checked against the request's subscription, or Root when the request has none. For
        // example, a request with no subscription that reads a root context needs the permission
        // at Root.
        if (securityContext.SubscriptionSpecifier.IsRoot)
        {
            var requestSubscription = requestContext.RequestSubscription ?? SubscriptionSpecifier.Root;
            await authService.RequirePermissionAsync(User, requestSubscription, Permissions.ManageSecurityContexts);
        }
        else
        {
            await authService.RequirePermissionAsync(User, securityContext, Permissions.ManageSecurityContexts);
        }
        return await scopedModelConverter.ToFullModelAsync(securityContext);
    }

    [HttpPut("{id}")]
    public async Task<SecurityContextOperationResult> UpdateSecurityContext(Guid id, SecurityContextData request)
    {
        try
        {
            var securityContext = await securityContextService.GetAsync(id);
            // The check comes before UpdateAsync, so a caller without the permission changes
            // nothing. Anything the check throws escapes the catch unless it is one of the mapped
            // types.
            await authService.RequirePermissionAsync(User, securityContext, Permissions.ManageSecurityContexts);
            await securityContextService.UpdateAsync(securityContext, request);
            return new SecurityContextOperationResult { Success = true, Model = await scopedModelConverter.ToFullModelAsync(securityContext) };
        }
        catch (Exception ex) when (tryHandleException(ex, out var result))
        {
            return result;
        }
    }

    [HttpDelete("{id}")]
    public async Task DeleteSecurityContext(Guid id)
    {
        // This follows the same load-then-check order as update, but with no result wrapper: every
        // exception propagates and success returns no body.
        var securityContext = await securityContextService.GetAsync(id);
        await authService.RequirePermissionAsync(User, securityContext, Permissions.ManageSecurityContexts);
        await securityContextService.DeleteAsync(securityContext);
    }

    private bool tryHandleException(Exception ex, out SecurityContextOperationResult result)
    {
        // Maps the exception to a failure. For example, ApiException<ErrorCodesV2> with
        // PKI_CERTIFICATE_CHAIN_ERR becomes BadCertificate, while any other error code gives null.
        // The cast on the last arm makes the switch result nullable so the null arms type-check.
        var failures = ex switch
        {
            SecurityContextNameTakenException exception => SecurityContextOperationFailures.NameTaken,
            CertificateIsNotRootException exception => SecurityContextOperationFailures.CertificateIsNotRoot,
            TrustedRootAlreadyAddedException exception => SecurityContextOperationFailures.TrustedRootAlreadyAdded,
            ApiException<ErrorCodesV2> exception => exception.ErrorCode switch
            {
                ErrorCodesV2.PKI_CERTIFICATE_CHAIN_ERR => SecurityContextOperationFailures.BadCertificate,
                _ => null,
            },
            _ => (SecurityContextOperationFailures?)null,
        };
        // Only a non-null failure is handled and returned as a result.
        if (failures is not null)
        {
            result = new SecurityContextOperationResult { Failure = failures.Value };
            return true;
        }
        // Returning false makes the filter decline, so the original exception keeps propagating.
        result = null;
        return false;
    }
}
