/*
 * Creates and reads OpenIddict authorization records that tie a client application, a user and a
 * certificate together. CreateAsync builds a permanent, valid descriptor carrying the requested
 * scope, with the response type and PKCE challenge values as JSON properties. It populates a new
 * entity from the descriptor, sets the local certificate and session fields, and stores it through
 * the authorization manager. GetConsentedRequestAsync later reads those three properties back as
 * strings.
 */
using System;
using System.Collections.Immutable;
using System.Text.Json;
using System.Threading.Tasks;
using Melsano.Psc.Site.Entities;
using OpenIddict.Abstractions;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Services;
using OpenIddict.Core;
using Melsano.Psc.Site.Classes.Json;
using Melsano.Psc.Api;

namespace Melsano.Psc.Site.Business.Repositories;

public class PscAuthorizationRepository
{
	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;
	private readonly OpenIddictAuthorizationManager<PscAuthorization> authorizationManager;

	public PscAuthorizationRepository(AppDbContext dbContext, ExceptionBuilder exception,
				OpenIddictAuthorizationManager<PscAuthorization> authorizationManager) {
		this.dbContext = dbContext;
		this.exception = exception;
		this.authorizationManager = authorizationManager;
	}

    public async Task<PscAuthorization> CreateAsync(
			Guid authorizationId,
			AuthorizationRequestJsonV1 authorizationRequest,
        	string certificateAuthorizationSession,
			TimeSpan ampliaSessionLifetime,
			PscApplication client,
			User user,
			Certificate certificate) {

		var pscAuthorization = new PscAuthorization();
		var appDescriptor = buildNewAuthorizationDescriptor(
			authorizationRequest, client, user);
		
		await authorizationManager.PopulateAsync(pscAuthorization, appDescriptor);

		// The caller chooses the authorization id rather than leaving it to the store; it is set
		// after populating so the descriptor does not overwrite it.
		pscAuthorization.Id = authorizationId;
		pscAuthorization.UserId = user.Id;
    	pscAuthorization.CertificateId = certificate.Id;
    	pscAuthorization.CertificateAuthorizationSession = certificateAuthorizationSession;
    	pscAuthorization.AuthorizedIdentifier = certificate.SubjectIdentifier;
    	pscAuthorization.AuthorizedIdentifierType = IdentifierUtils.ParseIdentifierType(certificate.SubjectIdentifier);
    	// Stored as whole seconds, and the cast drops any fraction: 90 minutes gives 5400, and 1.5
    	// seconds gives 1.
    	pscAuthorization.AccessTokenLifetime = (int)ampliaSessionLifetime.TotalSeconds;

		await authorizationManager.CreateAsync(pscAuthorization);

		return pscAuthorization;
    }

	private OpenIddictAuthorizationDescriptor buildNewAuthorizationDescriptor(
						AuthorizationRequestJsonV1 authorizationRequest,
						PscApplication client, User user) {
		var descriptor = new OpenIddictAuthorizationDescriptor
        {
            ApplicationId = client.Id.ToString(),
            Subject = user.Subject,
            CreationDate = DateTimeOffset.Now,
            Status = OpenIddictConstants.Statuses.Valid,
            Type = OpenIddictConstants.AuthorizationTypes.Permanent
        };

        // The whole scope string is added as one entry. The null-forgiving operator means a
        // missing scope is not checked here.
        descriptor.Scopes.Add(authorizationRequest.Scope!);

        // These three properties are the ones GetConsentedRequestAsync reads back; a null value
        // serializes as a JSON null.
        descriptor.Properties[OpenIddictConstants.Parameters.ResponseType] =
            JsonSerializer.SerializeToElement(authorizationRequest.ResponseType);

        descriptor.Properties[OpenIddictConstants.Parameters.CodeChallenge] =
            JsonSerializer.SerializeToElement(authorizationRequest.CodeChallenge);

        descriptor.Properties[OpenIddictConstants.Parameters.CodeChallengeMethod] =
            JsonSerializer.SerializeToElement(authorizationRequest.CodeChallengeMethod);

        return descriptor;
	}

    /// <summary>
    /// Returns the response type, the code challenge and the code challenge method, in that order,
    /// each null if absent.
    /// </summary>
    public async Task<(string?, string?, string?)> GetConsentedRequestAsync(PscAuthorization authorization) {
    	ImmutableDictionary<string, JsonElement> properties = await authorizationManager.GetPropertiesAsync(authorization);

    	return (
        getPropertyValue(properties, OpenIddictConstants.Parameters.ResponseType),
    		getPropertyValue(properties, OpenIddictConstants.Parameters.CodeChallenge),
       		getPropertyValue(properties, OpenIddictConstants.Parameters.CodeChallengeMethod)
		);
    }

    /// <summary>
    /// A missing key yields null, and so does a stored JSON null, because GetString returns null
    /// for it. Any other non-string value makes GetString throw InvalidOperationException.
    /// </summary>
    private static string? getPropertyValue(ImmutableDictionary<string, JsonElement> properties, string name) {
        if (!properties.TryGetValue(name, out JsonElement value)) {
			return null;
		}
        return value.GetString();
    }

    public async Task<PscAuthorization?> SelectByIdAsync(string id) {
    	return await authorizationManager.FindByIdAsync(id);
    }

    public async Task<PscAuthorization> SelectByIdRequiredAsync(string id) {
    	var authorization = await SelectByIdAsync(id);

    	if (authorization == null) {
			throw exception.Api(ErrorCodes.PscAuthorizationNotFound, new { id });
    	}

    	return authorization;
    }

}
