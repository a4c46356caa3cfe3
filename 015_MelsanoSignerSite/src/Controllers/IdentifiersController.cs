/*
 * Manages user identifiers through two parallel sets of routes. Routes under api/identifiers act
 * on the calling agent. The absolute /api/users/{userId}/identifiers routes, whose leading slash
 * bypasses the controller prefix, act on the user named in the path. On those routes a caller
 * whose own user id matches needs no extra permission; anyone else must hold UserManage at Root
 * scope, and this check runs before the user is loaded. Both sets then pass the chosen user to the
 * same identifier service method, so the add, update and delete rules are shared.
 */
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Api;
using System;
using Melsano.Signer.Site.Business.Repositories;
using System.Collections.Generic;
using System.Security.Claims;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/identifiers")]
    public class IdentifiersController : BusinessController
    {
        private readonly BusinessService businessService;
        private readonly IdentifierService identifierService;
        private readonly UserRepository userRepository;
        private readonly IAuthorizationService authService;

        public IdentifiersController(BusinessService businessService, IdentifierService identifierService, UserRepository userRepository, IAuthorizationService authService) : base(businessService)
        {
            this.businessService = businessService;
            this.identifierService = identifierService;
            this.userRepository = userRepository;
            this.authService = authService;
        }

        [HttpGet]
        public async Task<List<UserIdentifierModel>> GetIdentifiersAsync()
        {
            // The agent itself is passed as the user whose identifiers are listed, with no
            // permission check in this controller.
            var agent = businessService.UserAgent();
            return await identifierService.GetUserIdentifiersAsync( agent );
        }

        [HttpGet( "/api/users/{userId:guid}/identifiers" )]
        public async Task<List<UserIdentifierModel>> ListUserIdentifiers(Guid userId)
        {
            // Self access skips the permission check. For example, a caller whose user id equals
            // userId reads their own list, while any other caller must pass the root UserManage
            // check.
            if ( !businessService.AgentIsUserAndHasId( userId ) )
            {
                await authService.RequirePermissionAsync( User, SubscriptionSpecifier.Root, Permissions.UserManage );
            }

            var user = await userRepository.SelectByIdAsync( userId );
            var identifiers = await identifierService.GetUserIdentifiersAsync(user);

            return identifiers;
        }


        [HttpPost]
        public async Task<UserIdentifierModel> AddIdentifierAsync(UserIdentifierModel identifier)
        {
            var agent = businessService.UserAgent();
            // Same-named overloads are told apart by their routes; this one adds to the caller's
            // own identifiers.
            return await identifierService.AddUserIdentifierAsync( agent, identifier );
        }

        [HttpPost( "/api/users/{userId:guid}/identifiers" )]
        public async Task<UserIdentifierModel> AddIdentifierAsync(Guid userId, UserIdentifierModel identifier)
        {
            if ( !businessService.AgentIsUserAndHasId( userId ) )
            {
                await authService.RequirePermissionAsync( User, SubscriptionSpecifier.Root, Permissions.UserManage );
            }

            var user = await userRepository.SelectByIdAsync( userId );
            return await identifierService.AddUserIdentifierAsync( user, identifier );
        }

        [HttpPut( "{identifierId:guid}" )]
        public async Task<UserIdentifierModel> UpdateIdentifierAsync(Guid identifierId, [FromBody] UserIdentifierModel identifier)
        {
            var agent = businessService.UserAgent();
            // identifierId comes from the path and the body supplies the new values. The agent is
            // passed as the owning user.
            return await identifierService.UpdateUserIdentifierAsync(agent, identifierId, identifier);
        }

        [HttpPut( "/api/users/{userId:guid}/identifiers/{identifierId:guid}" )]
        public async Task<UserIdentifierModel> UpdateIdentifierAsync(Guid userId, Guid identifierId, [FromBody] UserIdentifierModel identifier)
        {
            if ( !businessService.AgentIsUserAndHasId( userId ) )
            {
                await authService.RequirePermissionAsync( User, SubscriptionSpecifier.Root, Permissions.UserManage );
            }

            var user = await userRepository.SelectByIdAsync( userId );
            return await identifierService.UpdateUserIdentifierAsync( user, identifierId, identifier );
        }

        [HttpDelete( "{identifierId:guid}" )]
        public async Task DeleteIdentifierAsync(Guid identifierId)
        {
            var agent = businessService.UserAgent();
            await identifierService.DeleteUserIdentifierAsync(agent, identifierId);
        }

        [HttpDelete( "/api/users/{userId:guid}/identifiers/{identifierId:guid}" )]
        public async Task DeleteIdentifierAsync(Guid userId, Guid identifierId)
        {
            // Deletion for another user follows the same order as the other userId routes:
            // permission check, then user lookup, then the service call.
            if ( !businessService.AgentIsUserAndHasId( userId ) )
            {
                await authService.RequirePermissionAsync( User, SubscriptionSpecifier.Root, Permissions.UserManage );
            }

            var user = await userRepository.SelectByIdAsync( userId );
            await identifierService.DeleteUserIdentifierAsync( user, identifierId );
        }
    }
}
