/*
 * Authenticates an application by challenge and response over a certificate, across two anonymous
 * POST requests that must come in order. Start matches the supplied certificate to an application
 * key, draws a random nonce, and returns it with its digest. It also writes an encrypted session
 * (key id, nonce, expiry) into a response header. Complete reads that header back from the
 * request, checks expiry and nonce reuse, and loads the key's stored certificate from blob
 * storage. It then verifies the signature over the nonce, marks the nonce as used and issues an
 * app token for the key's application. No session is stored on the server; the client carries it
 * and must echo the header.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.PublicKeyAuthentication;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Melsano.Spa.Engine.Controllers;


/// <summary>
/// The controller is anonymous because proving identity is its own job; callers hold no token until
/// Complete succeeds.
/// </summary>
[AllowAnonymous]
[Route("api/public-key-auth")]
public class PublicKeyAuthenticationController<TBusinessService,
                                               TEntitiesRepository, TAppDbContext, TRoleAuthorizationService,
                                               TSubscriptionMapper, TSubscriptionCache, TModelConverter,
                                               TParentIntegrationHelper,
                                               TSubscription, TAgent, TUser, TApplication,
                                               TSubscriptionAccess, TApplicationKey,
                                               TSubscriptionData, TSubscriptionModel,
                                               TUserData, TUserModel,
                                               TAuthorizationData, TRootAuthorizationData,
                                               TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
                                               TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions,
                                               TBlobStorageFolders>
    : Controller
    where TBusinessService : class,
        IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
            TSubscriptionData, TSubscriptionModel, TUserData, TUserModel,
            TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
            TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes,
        TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess,
        TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent,
        TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess,
        TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent,
        TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess,
        TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData,
        TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext,
        TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TSubscriptionModel,
        TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class,  TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess,
                                TEntityTypes, TRoles, TRootRoles>, new()

    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()

    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()

    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()

    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    // Start hashes the nonce with this algorithm and Complete verifies the signature with it, so
    // the two steps always agree on the digest.
    public static readonly DigestAlgorithm DefaultDigestAlgorithm = DigestAlgorithm.SHA256;

    private readonly TEntitiesRepository entitiesRepository;
    // Encrypts and decrypts the session header, so clients can carry the state but cannot read or
    // alter it.
    private readonly IDataProtector dataProtector;
    // Records which nonces have already been verified, so one signed challenge cannot be completed
    // twice.
    private readonly IChallengeVerificationRegistry challengeVerificationRepository;
    // Holds application certificates in the AppCerts folder, keyed by application key id; Complete
    // reads the signing certificate from here.
    private readonly Commons.BlobStorage.IBlobStorage<TBlobStorageFolders> blobStorage;
    // Issues the app token returned by a successful Complete.
    private readonly IAppTokenProvider appTokenProvider;

    public PublicKeyAuthenticationController(
            TEntitiesRepository dbContext,
            IDataProtectionProvider dataProtectionProvider,
            IChallengeVerificationRegistry challengeVerificationRepository,
            Commons.BlobStorage.IBlobStorage<TBlobStorageFolders> blobStorage,
            IAppTokenProvider appTokenProvider)
    {
        this.entitiesRepository = dbContext;
        // The protector's purpose string is the full name of the nested AuthenticationSession
        // type. Renaming or moving that class changes the purpose, and headers issued before the
        // change then fail to unprotect.
        this.dataProtector = dataProtectionProvider.CreateProtector(typeof(AuthenticationSession).FullName!);
        this.challengeVerificationRepository = challengeVerificationRepository;
        this.blobStorage = blobStorage;
        this.appTokenProvider = appTokenProvider;
    }

    [HttpPost]
    public async Task<StartPublicKeyAuthenticationResponse> Start([FromBody] StartPublicKeyAuthenticationRequest request)
    {
        // The caller's certificate is used only to find the key by thumbprint; Complete verifies
        // against the copy in blob storage, not this upload.
        var cert = EngineUtil.DecodeExternalCertificate<TErrorCodes>(request.CertificateContent);
        var certThumb = EngineUtil.GetCertificateThumbprint(cert);

        // Both application id and thumbprint must match, so a certificate registered for a
        // different application is rejected.
        var applicationKey = await entitiesRepository.ApplicationKeys
            .FirstOrDefaultAsync(k => k.ApplicationId == request.ApplicationId && k.CertificateThumbprint == certThumb);
        if (applicationKey == null)
        {
            throw new ApiException<TErrorCodes>(
                CommonErrorCodes.Certificate_NotMatching.Cast<TErrorCodes>(),
                $"No application public key was found matching applicationId {request.ApplicationId} and certificate thumbprint {certThumb}");
        }

        // The nonce is ChallengeNonceLength bytes from a cryptographic generator and is exactly
        // the data Complete verifies the signature against.
        var digestData = new byte[EngineConstants.ChallengeNonceLength];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(digestData);
        }

        // The session keeps only the key id, not the certificate, which is why Complete reloads
        // both the certificate and the key. The expiry is a fixed validity window added to the
        // current time.
        var authSession = new AuthenticationSession()
        {
            ApplicationKeyId = applicationKey.Id,
            Nonce = digestData,
            ExpiresOn = DateTimeOffset.Now + EngineConstants.PublicKeyAuthenticationValidity
        };

        // Both the raw nonce and its precomputed hash are returned, with the algorithm's name and
        // OID, so a client can sign either form. Complete checks the signature against the raw
        // nonce using the same algorithm.
        var result = new StartPublicKeyAuthenticationResponse()
        {
            ToSignData = digestData,
            ToSignHash = DefaultDigestAlgorithm.ComputeHash(digestData),
            DigestAlgorithmName = DefaultDigestAlgorithm.Name,
            DigestAlgorithmOid = DefaultDigestAlgorithm.Oid
        };

        // The session goes out only as a response header; a client that drops it cannot call
        // Complete.
        setSession(authSession);

        return result;
    }

    [HttpPost("complete")]
    public async Task<CompletePublicKeyAuthenticationResponse> Complete([FromBody] CompletePublicKeyAuthenticationRequest request)
    {
        // Throws a MissingState or InvalidState API error if the header is absent, empty or cannot
        // be decrypted.
        var session = getSession();

        // The expiry check runs first, so a stale session fails before any registry, storage or
        // signature work.
        if (DateTimeOffset.Now > session.ExpiresOn)
        {
            throw new ApiException<TErrorCodes>(
                CommonErrorCodes.PublicKeyAuthentication_Expired.Cast<TErrorCodes>(),
                "This public key authentication process has expired, please start over");
        }

        // Check if the nonce has already been used since the authentication session begun
        if (await challengeVerificationRepository.PeekHasBeenVerifiedAsync(session.Nonce))
        {
            throw new ApiException<TErrorCodes>(
                CommonErrorCodes.Challenge_Reused.Cast<TErrorCodes>(),
                "This nonce has already been used");
        }

        // The certificate blob is looked up under the application key id recorded in Start.
        var signatureCert = PKCertificate.Decode(await blobStorage.GetAsync(
            CommonBlobStorageFolders.AppCerts.Cast<TBlobStorageFolders>(),
            session.ApplicationKeyId));

        // Verification covers the session's nonce, not any data from the request body; only the
        // signature comes from the caller.
        var signatureVerificationResult = signatureCert.GetSignatureCsp(DefaultDigestAlgorithm).VerifyData(session.Nonce, request.Signature);
        if (!signatureVerificationResult)
        {
            throw new ApiException<TErrorCodes>(CommonErrorCodes.Certificate_SignatureVerificationFailed.Cast<TErrorCodes>(),
                "The signature verification failed");
        }

        // Mark the nonce as used
        // If it has already been used since the call to PeekHasBeenVerifiedAsync(), the next call will fail 
        var challengeReused = await challengeVerificationRepository.GetHasBeenVerifiedAsync(session.Nonce);
        // A true result means another request marked this nonce between the peek and now, so this
        // one is refused.
        if (challengeReused)
        {
            throw new ApiException<TErrorCodes>(
                CommonErrorCodes.Challenge_Reused.Cast<TErrorCodes>(),
                "This nonce has already been used");
        }

        // The key is reloaded because the token is issued per application, and the session holds
        // only the key id.
        var applicationKey = await entitiesRepository.GetRequiredApplicationKeyAsync(session.ApplicationKeyId);

        // The token is bound to the key's application id and carries its own expiry, which is
        // returned to the caller.
        var (applicationToken, expiresOn) = appTokenProvider.Issue(applicationKey.ApplicationId);

        return new CompletePublicKeyAuthenticationResponse
        {
            AppToken = applicationToken,
            ExpiresOn = expiresOn
        };
    }
    // Serializes the session to JSON, protects it and writes it to the response header that
    // getSession later reads from the request. Newtonsoft writes the byte[] nonce as a base64
    // string.
    private void setSession(AuthenticationSession session)
    {
        var encryptedSession = dataProtector.Protect(JsonConvert.SerializeObject(session));
        this.Request.HttpContext.Response.Headers["X-Public-Key-Auth-Session-State"] = encryptedSession;

    }
    // Restores the session written by setSession. A missing header and an empty first value both
    // raise MissingState. A CryptographicException from Unprotect, such as for a tampered value or
    // one from another purpose, raises InvalidState. Only the first value of the header is read.
    private AuthenticationSession getSession()
    {
        if (!this.Request.HttpContext.Request.Headers.TryGetValue("X-Public-Key-Auth-Session-State", out var stateHeader))
        {
            throw new ApiException<TErrorCodes>(
                CommonErrorCodes.PublicKeyAuthentication_MissingState.Cast<TErrorCodes>(),
                "The public key authentication session state header is missing (X-Public-Key-Auth-Session-State)");
        }

        var encryptedState = stateHeader.First();
        if(string.IsNullOrEmpty(encryptedState))
        {
            throw new ApiException<TErrorCodes>(
                CommonErrorCodes.PublicKeyAuthentication_MissingState.Cast<TErrorCodes>(),
                "The public key authentication session state header is empty");
        }

        try
        {
            var session = JsonConvert.DeserializeObject<AuthenticationSession>(dataProtector.Unprotect(encryptedState));
            return session!;
        }
        catch (CryptographicException ex)
        {
            throw new ApiException<TErrorCodes>(
                CommonErrorCodes.PublicKeyAuthentication_InvalidState.Cast<TErrorCodes>(),
                "Invalid public key authentication session state", ex);
        }
    }

    // Its JSON property names form the header payload, so renaming a property breaks headers from
    // sessions already in flight.
    class AuthenticationSession
    {
        public Guid ApplicationKeyId { get; set; }
        public byte[] Nonce { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
    }
}
