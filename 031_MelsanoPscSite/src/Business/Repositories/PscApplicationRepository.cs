/*
 * Manages OAuth client applications through OpenIddict's application manager, adding local fields:
 * comments, contact email, a linked Application record and an optional registration certificate
 * kept in blob storage. Creation builds a descriptor with endpoint, grant, scope and response-type
 * permissions, populates the entity from it, validates it and lets the manager store it, returning
 * any generated secret. Updates merge the supplied fields and pass through the same validation
 * helper. Lookups by client id or primary key, secret checking and a paginated, name-filtered
 * listing complete the repository.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Psc.Site.Entities;
using OpenIddict.Abstractions;
using Newtonsoft.Json;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine.Entities;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Api.OAuthClients;
using Melsano.Pki;
using Melsano.Spa.Api;
using Melsano.Psc.Api.PscApplication;
using OpenIddict.Core;
using Microsoft.EntityFrameworkCore;
using Melsano.Psc.Api;

namespace Melsano.Psc.Site.Business.Repositories;

public class PscApplicationRepository
{
	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;
	private readonly BlobStorage blobStorage;
	private readonly OpenIddictApplicationManager<PscApplication> applicationManager;
	private readonly ModelConverter mc;

	public PscApplicationRepository(AppDbContext dbContext, ExceptionBuilder exception, BlobStorage blobStorage,
				OpenIddictApplicationManager<PscApplication> applicationManager, ModelConverter mc) {
		this.dbContext = dbContext;
		this.exception = exception;
		this.blobStorage = blobStorage;
		this.applicationManager = applicationManager;
		this.mc = mc;
	}

    /// <summary>
    /// Returns the entity and the plaintext secret. The secret is null for public clients, and this
    /// return value is the only place it is available in plain form, since OpenIddict stores client
    /// secrets hashed.
    /// </summary>
    public async Task<(PscApplication, string?)> CreateAsync(BaseNewClientData data, PKCertificate? certificate = null, bool isPublic = false) {
    	var pscApplication = new PscApplication();

    	var appDescriptor = buildNewApplicationDescriptor(data, isPublic);
		await applicationManager.PopulateAsync(pscApplication, appDescriptor);

		if (certificate != null) {
			// Stored as the base64 text of the SHA-256 thumbprint.
			pscApplication.RegistrationCertificateThumbprint = Convert.ToBase64String(certificate.ThumbprintSHA256);
		}
		
		pscApplication.Comments = data.Comments;
		pscApplication.EmailAddress = data.Email;

		pscApplication.Application = new Application() {
			Id = Guid.NewGuid(),
			Name = data.Name,
		};

		var secret = isPublic ? null : Utils.GetRandomBase64String(32);
		// Validation runs before CreateAsync so invalid data raises PscApplicationInvalidData
		// before anything is stored.
		await validateApplicationAsync(pscApplication, secret);
		await applicationManager.CreateAsync(pscApplication, secret);

		if (certificate != null) {
			// Keyed by the ClientId taken from the descriptor; GetRegistrationCertificateAsync
			// reads it back under the same key.
			await saveRegistrationCertificateAsync(pscApplication.ClientId!, certificate);	
		}

		return (pscApplication, secret);
    }

    /// <summary>
    /// Puts the plaintext secret on the entity so the manager validates the client with it. Any
    /// error messages are joined with CRLF into the exception payload. On success the field is
    /// cleared again when a secret was supplied, because that secret is passed separately to
    /// CreateAsync or UpdateAsync. Without a secret the existing value stays.
    /// </summary>
    private async Task validateApplicationAsync(PscApplication pscApplication, string? secret = null) {
		pscApplication.ClientSecret = secret ?? pscApplication.ClientSecret;
		var validationResults = applicationManager.ValidateAsync(pscApplication);
		bool anyError = await validationResults.AnyAsync();

		if (anyError) {
			var sb = await validationResults
				.Select(a => a.ErrorMessage)
				.AggregateAsync((a, b) => a + "\r\n" + b);

			throw exception.Api(ErrorCodes.PscApplicationInvalidData, new { sb });
		}

		pscApplication.ClientSecret = secret != null ? null : pscApplication.ClientSecret;
    }

	private OpenIddictApplicationDescriptor buildNewApplicationDescriptor(BaseNewClientData data, bool isPublic = false) {
	
		// The client id is a fresh GUID string, unrelated to the Application.Id GUID created later
		// in CreateAsync.
		var appDescriptor = new OpenIddictApplicationDescriptor
		{
			ClientId = Guid.NewGuid().ToString(),
			DisplayName = data.Name,
			ClientType = isPublic ? OpenIddictConstants.ClientTypes.Public : OpenIddictConstants.ClientTypes.Confidential,
		};

		// Endpoint permissions
		appDescriptor.Permissions.Add(OpenIddictConstants.Permissions.Endpoints.Token);
		appDescriptor.Permissions.Add(OpenIddictConstants.Permissions.Endpoints.Authorization);

		// Grant Type Configuration
		appDescriptor.Permissions.Add(OpenIddictConstants.Permissions.GrantTypes.AuthorizationCode);
		// Public clients get the gt:direct permission in place of the client-credentials grant;
		// both kinds get the authorization-code grant.
		appDescriptor.Permissions.Add(isPublic ? "gt:direct" : OpenIddictConstants.Permissions.GrantTypes.ClientCredentials);

		// OAuth Scopes
		foreach(var scope in Utils.GetScopes()) {
			// Every scope from Utils.GetScopes is granted, prefixed with OpenIddict's scope
			// permission prefix.
			appDescriptor.Permissions.Add(OpenIddictConstants.Permissions.Prefixes.Scope + scope);
		}

		// Response Type Configuration
		appDescriptor.Permissions.Add(OpenIddictConstants.Permissions.ResponseTypes.Code);
		if (isPublic) {
			appDescriptor.Permissions.Add("rst:direct");
		}

		// Redirect Configuration
		if (!isPublic) {
			// Only confidential clients register redirect URIs; for public clients
			// data.RedirectURIs is ignored.
			data.RedirectURIs.ForEach(u => {
				appDescriptor.RedirectUris.Add(u);
			});
		}

		return appDescriptor;
	}

    public async Task<PscApplication?> SelectByClientIdAsync(string clientId) {
    	return await applicationManager.FindByClientIdAsync(clientId);
    }

    public async Task<PscApplication> SelectByClientIdRequiredAsync(string clientId) {
    	var application = await SelectByClientIdAsync(clientId);

    	if (application == null) {
			throw exception.Api(ErrorCodes.PscApplicationNotFound, new { clientId });
    	}

    	return application;
    }

    /// <summary>
    /// An unknown client id throws PscApplicationNotFound instead of returning false.
    /// </summary>
    public async Task<bool> ValidateClientCredentialsAsync(string clientId, string clientSecret) {
    	var pscApplication = await SelectByClientIdRequiredAsync(clientId);

    	return await applicationManager.ValidateClientSecretAsync(pscApplication, clientSecret);
    }

    /// <summary>
    /// Null fields keep their current values, except Email, which is always overwritten, even with
    /// null. Redirect URIs are stored as a JSON array string.
    /// </summary>
    public async Task UpdateApplicationAsync(PscApplication pscApplication, ClientMaintenanceData data) {
		pscApplication.DisplayName = data.Name ?? pscApplication.DisplayName;
		pscApplication.Comments = data.Comments ?? pscApplication.Comments;

		pscApplication.RedirectUris = data.RedirectURIs == null ? pscApplication.RedirectUris :
			JsonConvert.SerializeObject(data.RedirectURIs);

		pscApplication.EmailAddress = data.Email;

		// A new secret is handed to UpdateAsync, which replaces the stored one. Otherwise the
		// entity is updated and keeps its current secret.
		if (data.ClientSecret != null) {
			await validateApplicationAsync(pscApplication, data.ClientSecret);
			await applicationManager.UpdateAsync(pscApplication, data.ClientSecret);
		} else {
			await validateApplicationAsync(pscApplication);
			await applicationManager.UpdateAsync(pscApplication);
		}
    }

    /// <summary>
    /// Reads the blob that CreateAsync saved under the client id. Only clients registered with a
    /// certificate have one.
    /// </summary>
    public async Task<PKCertificate> GetRegistrationCertificateAsync(string clientId) {
    	var buffer = await blobStorage.GetAsync(BlobStorageFolders.RegistrationCertificates, clientId);
    	return PKCertificate.Decode(buffer!);
    }

    private async Task saveRegistrationCertificateAsync(string clientId, PKCertificate certificate) {
    	await blobStorage.PutAsync(BlobStorageFolders.RegistrationCertificates, clientId, certificate.EncodedValue);
    }

	public async Task<PaginatedSearchResponse<PscApplicationSummary>> SelectPaginatedAsync(PaginatedSearchParams searchParams)
	{
		var query = dbContext.PscApplications
			.AsQueryable();

		if (!string.IsNullOrEmpty(searchParams.Q)) {
			query = query
				.Where(pa => pa.DisplayName.Contains(searchParams.Q));
		}

        query = query.OrderBy(pa => pa.DisplayName, searchParams.Order);

        // The count is taken before Skip and Take, so it is the total number of matches. With
        // Offset 20 and Limit 10 the page holds matches 21 to 30, while count may be 57.
        var count = await query.CountAsync();

        var results = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

		var applications = results
			.Select(mc.ToSummary);

		return new PaginatedSearchResponse<PscApplicationSummary>(applications, count);
	}

    public async Task<PscApplication> SelectByIdRequiredAsync(Guid id)
    {
        var pscApplication = await dbContext.PscApplications
            .AsQueryable()
            .Where(pa => pa.Id == id)
            .FirstOrDefaultAsync();

        if (pscApplication == null) {
            // Unlike the client-id lookup, this passes a message string as the error detail.
            throw exception.Api(ErrorCodes.PscApplicationNotFound, $"Psc application with id {id} not found");
        }

        return pscApplication;
    }
}
