using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Services;
using Allow = Melsano.AmpliaRegNg.Api.Allow;
using Microsoft.AspNetCore.Mvc;
using Grant.Id.Client;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/users")]
public class UsersController : BusinessController
{
    private readonly UserService userService;
    private readonly UserRepository userRepository;
    private readonly ModelConverter mc;
    private readonly IGrantIdUserService grantIdUserService;
    private readonly RequestContext requestContext;

    public UsersController( BusinessService businessService, UserService userService, UserRepository userRepository, ModelConverter mc, IGrantIdUserService grantIdUserService, RequestContext requestContext ) : base( businessService )
    {
        this.userService = userService;
        this.userRepository = userRepository;
        this.mc = mc;
        this.grantIdUserService = grantIdUserService;
        this.requestContext = requestContext;
    }

    [HttpGet( "phone-number/validation" )]
    public bool ValidatePhoneNumber( [FromQuery] string phoneNumber )
    {
        return userService.ValidatePhoneNumber( phoneNumber );
    }

    /// <summary>
    /// Obtém um usuário a partir do CPF ou email. Apenas usuários de um mesmo parceiro de acessar as informações sobre os usuários entre si.
    /// </summary>
    [HttpGet( "/api/v2/users" )]
    [RequirePermission( Allow.DoUsuariosDoSistema, false )]
    public async Task<UserModel?> Get( [FromQuery] string identifier )
    {
        // The local database is searched first. The identity service is queried only when no local
        // user matches.
        var user = await userRepository.SelectByIdentifierAsync( identifier );

        if( user != null )
        {
            // Subscription accesses exist only for local users, and the model is built relative to
            // the subscription of the request.
            var accesses = await BusinessService.GetAgentSubscriptionsAsync( user );
            return mc.ToModel( user, RequestSubscription, accesses );
        }

        // A user known only to the identity service comes back without local subscription data.
        try
        {
            // Only the UserNotFound error is caught and turned into a null result. Any other error
            // from the identity service propagates to the caller.
            return mc.ConvertModel( await grantIdUserService.GetUserByIdentifierAsync( identifier ) );
        }
        catch( Grant.Id.Client.GrantIdApiException ex ) when( ex.Code == Grant.Id.Api.ErrorCode.UserNotFound )
        {
        }

        // Null means the identifier matched neither a local user nor an identity-service user.
        return null;
    }

    /// <summary>
    /// Retorna os dados de um usuário global, retornando a listagem de assinaturas sem restrições quanto a Autoridade de Registro visualizadora ou nível de restritividade do usuário alvo. Usuários de Autoridades de Certificação Cloud tem essa visão plena.
    /// </summary>
    [HttpGet( "/api/v2/users/{id}/unfiltered" )]
    [RequirePermission( Allow.DoUsuariosDoSistema, false )]
    public async Task<UserModel> GetUnfilteredUser( Guid id )
    {
        var user = await BusinessService.GetUserAsync( id );
        return await BusinessService.GetUnfilteredAgentModelAsync( user );
    }

    /// <summary>
    /// Cria um usuário a partir do CPF ou email.
    /// Caso seja passado um CPF, busca dados cadastrais no Serpro para gerar usuário. Caso seja passado o email, cria usuário vazio.
    /// Somente usuario com permissão de criar usuário poderá realizar este serviço. UC1300
    /// </summary>
    [HttpPost( "/api/v2/users" )]
    [RequirePermission( Allow.AC12_CriarUsuarioNaAutoridade, false )]
    public async Task<CreateUserResponse> Create( CreateUserRequest request )
    {
        // Only the new user's id is returned. The caller fetches the full model separately if
        // needed.
        var user = await userService.CreateUserAsync( request );

        return new CreateUserResponse
        {
            Id = user.Id
        };
    }

    /// <summary>
    /// Edita os dados de um usuário
    /// </summary>
    /// <param name="id">ID do usuário</param>
    [HttpPut( "/api/v2/users/{id}" )]
    [RequirePermission( Allow.AC12_CriarUsuarioNaAutoridade, false )]
    public async Task Update( Guid id, UpdateUserRequest request )
    {
        var user = await userRepository.SelectByIdAsync( id );
        await userService.UpdateUserAsync( user, request );
    }

    /// <summary>
    /// Retorna uma lista (descrição) das permissões que o usuário alvo passará a ter na assinatura requisitada (header x-asaas) com base nos papéis que o usuário visualizador pode dar ao usuário alvo
    /// </summary>
    [HttpGet( "/api/v2/users/{userId}/permissions" )]
    [RequirePermission( Allow.DoUsuariosDoSistema, false )]
    public async Task<PermissionsDescriptionResponse> GetUserPermissionsDescriptionOnSubscription( Guid userId )
    {
        // The description depends on the subscription named in the request header, so a normal
        // subscription must be specified before the user is loaded.
        requestContext.EnsureNormalSubscriptionSpecified();

        var user = await BusinessService.GetUserAsync( userId );

        return await userService.GetUserPermissionsDescriptionOnRequestSubscriptionAsync( user );
    }

    /// <summary>
    /// Retorna uma lista (descrição) das permissões que o usuário alvo passará a ter na assinatura requisitada (header x-asaas) com base nos papéis que o usuário visualizador especificar na lista de papéis da chamada
    /// </summary>
    [HttpGet( "/api/v2/users/permissions-preview" )]
    [RequirePermission( Allow.DoUsuariosDoSistema, false )]
    public PermissionsDescriptionResponse GetPermissionsDescriptionPreviewOnSubscription( [FromQuery] List<Roles> roles )
    {
        // The same header rule as above applies. Only the roles passed in the query are described,
        // not the roles the user already holds.
        requestContext.EnsureNormalSubscriptionSpecified();

        return userService.GetPermissionsDescriptionForRequestSubscription( roles );
    }

    /// <summary>
    /// Retorna as permissões de um usuário alvo na Assinatura requisitada (header x-asaas)
    /// </summary>
    [HttpGet( "/api/v2/users/{userId}/permissions/unfiltered" )]
    [RequirePermission( Allow.DoUsuariosDoSistema, false )]
    public async Task<Spa.Api.Users.UserPermissionsResponse<Roles, RootRoles>> GetUnfilteredUserPermissionsOnRequestSubscription( Guid userId )
    {
        // This uses the general subscription check, not the normal-subscription check used by the
        // two permission-description endpoints above.
        BusinessService.EnsureSubscriptionSpecified();

        var user = await BusinessService.GetUserAsync( userId );

        return await BusinessService.GetUnfilteredUserPermissionsOnRequestSubscriptionAsync( user );
    }
}
