/*
 * Manages authorization requests for the direct authorization flow. Request parameters are stored
 * as JSON in blob storage, keyed by a new GUID, and read back in the V0 or V1 shape when needed.
 * StartDirectAuthorizationFlowAsync validates the client, the certificate pairing and the scope
 * for the requesting user, saves the parameters and returns a URI carrying the request id.
 * CreateAuthorizationAsync checks the approving user and certificate against any bound in the
 * stored request, then creates a certificate authorization session and saves the authorization.
 * GetAuthorizationRequestStatusAsync reports Approved, Pending or NotFound from the database and
 * the blob.
 */
using Melsano.Psc.Site.Services;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes.Json;
using Melsano.Psc.Api;
using Melsano.Psc.Api.AuthorizationRequest;
using Melsano.Psc.Site.Entities;
using Melsano.Amplia.Client;
using Melsano.Spa.Engine;

using Microsoft.AspNetCore.Http;

using System.Web;
using System.Collections.Specialized;

namespace Melsano.Psc.Site.Business;

public class AuthorizationService
{
    #region Variables

    private readonly RequestContext requestContext;
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly ExceptionBuilder exception;
    private readonly BlobStorage blobStorage;
    private readonly CertificateAuthorizationSessionService certificateAuthorizationSessionService;
    private readonly PscApplicationRepository pscApplicationRepository;
    private readonly PscAuthorizationRepository pscAuthorizationRepository;
    private readonly CertificateRepository certificateRepository;
    private readonly UserService userService;
    private readonly UserRepository userRepository;
    private readonly ConfigurationService configurationService;

    #endregion

    public AuthorizationService(RequestContext requestContext, IHttpContextAccessor httpContextAccessor, ExceptionBuilder exception, BlobStorage blobStorage, CertificateAuthorizationSessionService certificateAuthorizationSessionService, PscApplicationRepository pscApplicationRepository, PscAuthorizationRepository pscAuthorizationRepository, CertificateRepository certificateRepository, UserService userService, UserRepository userRepository, ConfigurationService configurationService)
    {
        this.requestContext = requestContext;
        this.httpContextAccessor = httpContextAccessor;
        this.exception = exception;
        this.blobStorage = blobStorage;
        this.certificateAuthorizationSessionService = certificateAuthorizationSessionService;
        this.pscApplicationRepository = pscApplicationRepository;
        this.pscAuthorizationRepository = pscAuthorizationRepository;
        this.certificateRepository = certificateRepository;
        this.userService = userService;
        this.userRepository = userRepository;
        this.configurationService = configurationService;
    }

    /// <summary>
    /// Salva os dados do GET /authorize como JSON
    /// </summary>
    public async Task SaveAuthorizationRequestParamsAsync(Guid authorizationRequestId, AuthorizationRequestJsonV1 authorizationRequestJson)
    {
        // The request id is the blob key, the same key that the readers and the status check use.
        await blobStorage.PutJsonAsync(BlobStorageFolders.AuthorizationRequest, authorizationRequestId, authorizationRequestJson);
    }

    /// <summary>
    /// V0 and V1 read the same blob under the same key; the caller chooses which shape to
    /// deserialize into.
    /// </summary>
    public async Task<AuthorizationRequestJsonV0> GetAuthorizationRequestParamsV0Async(Guid authorizationRequestId)
    {
        return await getAuthorizationRequestParamsAsync<AuthorizationRequestJsonV0>(authorizationRequestId);
    }

    public async Task<AuthorizationRequestJsonV1> GetAuthorizationRequestParamsV1Async(Guid authorizationRequestId)
    {
        return await getAuthorizationRequestParamsAsync<AuthorizationRequestJsonV1>(authorizationRequestId);
    }

    private async Task<T> getAuthorizationRequestParamsAsync<T>(Guid authorizationRequestId)
    {
        // A missing blob becomes an API error carrying the request id, so callers never receive
        // null.
        return await blobStorage.GetJsonIfExistsAsync<T>(BlobStorageFolders.AuthorizationRequest, authorizationRequestId) ?? throw exception.Api(ErrorCodes.Requisição_de_autorização_não_encontrada_ou_expirada, new { AuthorizationRequestId = authorizationRequestId });
    }

    /// <summary>
    /// Salva a autorização (aprovação) do usuário autenticado
    /// </summary>
    public async Task<PscAuthorization> CreateAuthorizationAsync(Guid authorizationRequestId, AuthorizationRequestJsonV1 authorizationRequest, CertificateUsageSessionData data, ManagedCertificateSession ampliaSession, User user)
    {
        // Both lookups use the Required variants and stop the approval if the client or the
        // certificate cannot be found.
        var client = await pscApplicationRepository.SelectByClientIdRequiredAsync(authorizationRequest.ClientId);
        var certificate = await certificateRepository.SelectByManagedCertificateIdRequiredAsync(data.ManagedCertificateId);

        // A null AuthorizingUserId means the stored request bound no user, so any authenticated
        // user may approve it.
        if (authorizationRequest.AuthorizingUserId is not null)
        {
            if (authorizationRequest.AuthorizingUserId != user.Id)
            {
                // Usuário que fez o OTP (/authorize) não está vinculado à sessão do certificado usado no /direct/authorize
                throw exception.Api(ErrorCodes.Usuário_do_authorize_não_bate_com_usuário_do_direct_authorize);
            }
        }

        // The same rule applies to the certificate: the check is made only when the request bound
        // one.
        if (authorizationRequest.CertificateId is not null)
        {
            if (authorizationRequest.CertificateId != certificate.Id)
            {
                // O certificado usado no OTP do authorize não bate com o certificado usado no /direct/authorize
                throw exception.Api(ErrorCodes.Certificado_do_authorize_não_bate_com_certificado_do_direct_authorize);
            }
        }

        // The service session is stored first, because the authorization record refers to its id
        // together with the session lifetime from the usage data.
        var certificateAuthorizationSessionId = await certificateAuthorizationSessionService.CreateAsync(ampliaSession);

        var authorization = await pscAuthorizationRepository.CreateAsync(authorizationRequestId, authorizationRequest, certificateAuthorizationSessionId, data.AmpliaSessionLifetime, client, user, certificate);

        return authorization;
    }

    /// <summary>
    /// Retorna se a solicitação de autorização existe ou não
    /// </summary>
    public async Task<(AuthorizationRequestStatus, PscAuthorization?)> GetAuthorizationRequestStatusAsync(Guid authorizationRequestId)
    {
        // Verifica se foi aprovada (aprovações ficam no BD Core)
        var authorization = await pscAuthorizationRepository.SelectByIdAsync(authorizationRequestId.ToString());

        // Approval is checked before the pending blob, so a request that has both reports
        // Approved.
        if (authorization is not null)
        {
            return (AuthorizationRequestStatus.Approved, authorization);
        }

        // Verifica se ainda existe e está pendente
        var pendingRequestExists = await blobStorage.ExistsAsync(BlobStorageFolders.AuthorizationRequest, authorizationRequestId.ToString());

        // Neither an authorization nor a blob means the request never existed or has expired; the
        // two cases cannot be told apart.
        return (pendingRequestExists ? AuthorizationRequestStatus.Pending : AuthorizationRequestStatus.NotFound, null);
    }

    public async Task<(Guid AuthorizationRequestId, Uri DirectAuthorizationUri)> StartDirectAuthorizationFlowAsync(DirectAuthorizationRequestData data)
    {
        #region Validate

        // Obtém o usuário da requisição
        var user = requestContext.GetUserAgent();

        // Valida client_id, certificado e scope
        await ensureValidDataAsync(data, user);

        #endregion

        // This one id serves as the blob key and as the rid query value, and later the
        // authorization's key.
        var authorizationRequestId = Guid.NewGuid();

        // Parâmetros da solicitação, consultados posteriormente no /direct/authorize
        var jsonRequest = new AuthorizationRequestJsonV1(
            httpContextAccessor.HttpContext!,
            data,
            user
        );

        // Saved only after validation passes, so an invalid request leaves nothing in storage.
        await SaveAuthorizationRequestParamsAsync(authorizationRequestId, jsonRequest);

        // Cria o Uri que o cliente usa para redirecionar o usuário ao Psc
        var directAuthorizationUri = buildDirectAuthorizationUri(authorizationRequestId);

        return (authorizationRequestId, directAuthorizationUri);
    }

    /// <summary>
    /// Checks run in order: client, certificate, user pairing, then scope. The first failure throws
    /// and stops the rest.
    /// </summary>
    private async Task ensureValidDataAsync(DirectAuthorizationRequestData data, User user)
    {
        var client = await pscApplicationRepository.SelectByClientIdRequiredAsync(data.ClientId);

        // Pode falhar se nao encontra o certificado
        var certificate = await certificateRepository.SelectByIdRequiredAsync(data.CertificateId);

        await userService.EnsureUserIsPairedWithCertificateAsync(user, certificate.Id);

        // Scopes devem ser válidos
        try
        {
            // The parsed value is discarded; only the parse matters, since an unknown scope raises
            // KeyNotFoundException.
            var scope = EnumEncoding.GetValue<Scopes>(data.Scope);
        }
        catch (KeyNotFoundException)
        {
            throw exception.Api(ErrorCodes.Scope_desconhecido, new { Scopes = data.Scope });
        }
    }

    private Uri buildDirectAuthorizationUri(Guid authorizationRequestId)
    {
        // Standard Uri combination applies: a base path ending in "/app/" yields
        // "/app/direct/authorize", while "/app" without the trailing slash loses "app" and yields
        // "/direct/authorize".
        var uri = new Uri(configurationService.AppOrSiteUri, "direct/authorize");
        var builder = new UriBuilder(uri);
        // An empty parsed collection is used so that ToString produces a URL-encoded query string.
        // v is "1", matching the AuthorizationRequestJsonV1 shape saved by the caller.
        NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);
        query.Add("rid", authorizationRequestId.ToString());
        query.Add("v", "1");
        builder.Query = query.ToString();
        return builder.Uri;
    }
}
