/*
 * Handles folder listing, lookup, creation, update, move and deletion over api/folders. Actions
 * that target one folder id first load the folder from the repository and require a permission on
 * that loaded entity. Only then do they read or change it, so a denied check stops the request
 * before any change is made. Listing, search and creation hand the request to the folder service
 * with no check in this controller, and the model converter turns entities into response models.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Controllers;

[ApiController]
[Route("api/folders")]
public class FoldersController : BusinessController
{
    private readonly ModelConverter mc;
    private readonly FolderService folderService;
    private readonly FolderRepository folderRepository;
    private readonly IAuthorizationService authService;
    private readonly UserRepository userRepository;
    private readonly SubscriptionRepository subscriptionRepository;

    public FoldersController(ModelConverter mc, BusinessService businessService, FolderService folderService,
        FolderRepository folderRepository,IAuthorizationService authService, UserRepository userRepository, SubscriptionRepository subscriptionRepository) :
        base(businessService)
    {
        this.mc = mc;
        this.folderService = folderService;
        this.folderRepository = folderRepository;
        this.authService = authService;
        this.userRepository = userRepository;
        this.subscriptionRepository = subscriptionRepository;
    }

    [DocumentedApi]
    [HttpGet]
    public async Task<PaginatedSearchResponse<FolderInfoModel>> List([FromQuery] PaginatedSearchParams searchParams, Guid? organizationId, bool filterByParent = false, Guid? parentId = null)
    {
        return await folderService.GetFoldersPaginatedBySubscriptionAsync( searchParams, User, organizationId, parentId, filterByParent );
    }

    [HttpGet("search")]
    public async Task<PaginatedSearchResponse<FolderInfoModel>> Search([FromQuery] PaginatedSearchParams searchParams)
    {
        return await folderService.GetFoldersPaginatedByUserAccessAsync( searchParams );
    }

    [HttpGet("recent")]
    public async Task<FolderRecentResponse> GetUserRecentFolders(int n = 10)
    {
        // Recent folders are those of the calling agent. n caps the count and is 10 when the query
        // omits it.
        var user = BusinessService.UserAgent();
        return await folderRepository.SelectRecentByUserAsync( user.Id, n );
    }

    [DocumentedApi]
    [HttpGet("{id}")]
    public async Task<FolderOrganizationModel> Get(Guid id)
    {
        var folder = await folderRepository.SelectByIdAsync( id, false );
        // Reading a single folder needs only FolderContentRead, the same permission as listing its
        // contents.
        await authService.RequirePermissionAsync( User, folder, Permissions.FolderContentRead );

        return new FolderOrganizationModel()
        {
            Id = folder.Id,
            Name = folder.Name,
            ParentId = folder.ParentFolderId,
            Organization = await subscriptionRepository.IsPersonalSubscriptionAsync(folder.SubscriptionId) ? null : mc.ToOrganizationModel(folder.Subscription)
        };

    }

    [HttpGet("{id}/details")]
    public async Task<FolderDetailsModel> GetDetails(Guid id)
    {
        var folder = await folderRepository.SelectDetailsByIdAsync( id );

        // Details need FolderManage rather than FolderContentRead, so a user who can read a
        // folder's content may still be refused here.
        await authService.RequirePermissionAsync( User, folder, Permissions.FolderManage );

        return mc.ToDetailsModel( folder );
    }

    [HttpGet("{id}/content")]
    public async Task<PaginatedSearchResponse<FolderContentItem>> ListContent(Guid id, [FromQuery] PaginatedSearchParams searchParams)
    {
        var folder = await folderRepository.SelectByIdAsync( id, false );
        await authService.RequirePermissionAsync( User, folder, Permissions.FolderContentRead );
        return await folderService.GetUserContentPaginatedBySubscriptionAsync( id, searchParams );
    }

    [DocumentedApi]
    [HttpPost]
    public async Task<FolderInfoModel> Create(FolderCreateRequest request)
    {
        var folder = await folderService.CreateAsync( request, User );
        
        return mc.ToModel(folder);
    }

    [HttpPut("{id}")]
    public async Task<FolderInfoModel> Update(Guid id, FolderUpdateRequest request)
    {
        // Update loads the detailed form and checks FolderManage. It then maps back the same
        // folder instance that was passed to UpdateAsync.
        var folder = await folderRepository.SelectDetailsByIdAsync( id );
        
        await authService.RequirePermissionAsync( User, folder, Permissions.FolderManage );        
        await folderService.UpdateAsync( folder, request );

        return mc.ToModel( folder );
    }

    [HttpPost("{id}/location")]
    public async Task Move(Guid id, FolderUpdateLocationRequest request)
    {
        var folder = await folderRepository.SelectByIdAsync( id, false );
        // The FolderMove check is made against the folder as loaded, before the service receives
        // the folder together with the requesting user.
        await authService.RequirePermissionAsync( User, folder, Permissions.FolderMove );
        await folderService.MoveAsync( folder, request, User );
    }

    [DocumentedApi]
    [HttpPost("{id}/delete")]
    public async Task Delete(Guid id, FolderDeleteRequest request)
    {
        var folder = await folderRepository.SelectByIdAsync( id, false );
        await authService.RequirePermissionAsync( User, folder, Permissions.FolderDelete );

        await folderService.DeleteAsync( folder, request, User );
    }
}
