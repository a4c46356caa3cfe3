/*
 * Exposes an application's default document metadata for reading and replacing. Each action loads
 * the application first, checks the caller's permission on it, and returns the metadata as a
 * dictionary from key to value list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MPermissions = Melsano.TelreTo.Api.Permissions;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// An application's default document metadata (merged into the metadata of the documents and
/// document keys it creates), as 010's client reads and replaces it.
/// </summary>
[Route("api/applications/{id}/default-document-metadata")]
[ApiController]
public class ApplicationDefaultDocumentMetadataController : BusinessController {
    private readonly IAuthorizationService authService;

    public ApplicationDefaultDocumentMetadataController(BusinessService businessService, IAuthorizationService authService) : base(businessService) {
        this.authService = authService;
    }

    [HttpGet]
    public async Task<Dictionary<string, List<string>>> Get(Guid id) {
        var app = await BusinessService.GetApplicationAsync(id);
        // The permission is checked against the loaded application, so the lookup must come first.
        await authService.RequirePermissionAsync(User, app, MPermissions.ReadSubscriptionApplications);
        return app.DefaultDocumentMetadata.ToDictionary();
    }

    [HttpPut]
    public async Task<Dictionary<string, List<string>>> Update(Guid id, Dictionary<string, List<string>> metadata) {
        var app = await BusinessService.GetApplicationAsync(id);
        await authService.RequirePermissionAsync(User, app, MPermissions.UpdateApplications);
        // The response is read from the application after the update, so it shows the stored
        // result rather than the request body.
        await BusinessService.UpdateAppDefaultDocumentMetadataAsync(app, metadata);
        return app.DefaultDocumentMetadata.ToDictionary();
    }
}
