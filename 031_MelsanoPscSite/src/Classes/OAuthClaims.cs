/*
 * Defines the claim names this site writes into OpenIddict tokens, with extensions that set them
 * on a ClaimsIdentity and read them back from a ClaimsPrincipal. Enum-valued claims are stored as
 * EnumEncoding codes and decoded with EnumEncoding.GetValue. The two CreateOAuthClaimsPrincipal
 * overloads build a principal for the OpenIddict server scheme. One covers a bare subject and
 * agent and always gets the Certificates scope. The other builds from a stored PscAuthorization
 * and adds certificate, managed session and authorized-identification claims, the authorization
 * id, a scope and the access token lifetime. GetAuthenticationPropertiesForAuthorizationFlow
 * copies the authorized identification back out into authentication properties.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Authentication;
using OpenIddict.Abstractions;
using System.Collections.Immutable;
using System.Security.Claims;
using System.Security.Principal;

namespace Melsano.Psc.Site.Classes;

public static class OAuthClaims
{
	public const string Subject = "sub";
	// The engine's agent id claim (its authentication, the routes' IsAuthenticated check and the agent lookup read it).
	public const string AgentId = Melsano.Spa.Engine.Authentication.Claims.AgentId;
	public const string AgentType = "agent_type";
	public const string CertificateId = "certificate_id";
	public const string ManagedCertificateSession = "managed_certificate_session";

	public static void SetSubject(this ClaimsIdentity claimsIdentity, string subject)
	{
		claimsIdentity.AddClaim(OAuthClaims.Subject, subject);
	}

	public static void SetAgentId(this ClaimsIdentity claimsIdentity, Guid agentId)
	{
		claimsIdentity.AddClaim(OAuthClaims.AgentId, agentId.ToString());
	}

	public static void SetAgentType(this ClaimsIdentity claimsIdentity, AgentTypes agentType)
	{
		claimsIdentity.AddClaim(OAuthClaims.AgentType, EnumEncoding.GetCode(agentType));
	}

	public static void SetCertificateId(this ClaimsIdentity claimsIdentity, Guid certificateId)
	{
		claimsIdentity.AddClaim(OAuthClaims.CertificateId, certificateId.ToString());
	}

	public static void SetManagedCertificateSession(this ClaimsIdentity claimsIdentity, string managedCertificateSession)
	{
		claimsIdentity.AddClaim(OAuthClaims.ManagedCertificateSession, managedCertificateSession);
	}

	public static void SetAuthorizedIdentificationType(this ClaimsIdentity claimsIdentity, IdentifierTypes identifierType)
	{
		claimsIdentity.AddClaim("authorized_identification_type", EnumEncoding.GetCode(identifierType));
	}

	public static void SetAuthorizedIdentification(this ClaimsIdentity claimsIdentity, string identifier)
	{
		claimsIdentity.AddClaim("authorized_identification", identifier);
	}

	/// <summary>
	/// Sets destinations on the claims present at call time, giving each only the access token
	/// destination, so none reach an identity token. Claims added afterwards get no destination
	/// from this call.
	/// </summary>
	public static void SetAccessTokenDestination(this ClaimsIdentity claimsIdentity)
	{
		claimsIdentity.SetDestinations(c => GetClaimsDestinations());

		List<string> GetClaimsDestinations() => new List<string> { OpenIddictConstants.Destinations.AccessToken };
	}

	/// <summary>
	/// Only the first scope is decoded; any further scopes on the principal are ignored.
	/// </summary>
	public static Scopes GetScope(this ClaimsPrincipal claimsPrincipal)
	{
		var scopes = claimsPrincipal.GetScopes();
		var scope = scopes.FirstOrDefault();

		return EnumEncoding.GetValue<Scopes>(scope);
	}

	public static string? GetSubject(this ClaimsPrincipal claimsPrincipal)
	{
		return claimsPrincipal.GetClaim(OAuthClaims.Subject);
	}

	/// <summary>
	/// The claim is required: a missing claim or a value that is not a GUID makes the Guid
	/// constructor throw.
	/// </summary>
	public static Guid GetAgentId(this ClaimsPrincipal claimsPrincipal)
	{
		return new Guid(claimsPrincipal.GetClaim(OAuthClaims.AgentId)!);
	}

	public static AgentTypes GetAgentType(this ClaimsPrincipal claimsPrincipal)
	{
		var agentType = claimsPrincipal.GetClaim(OAuthClaims.AgentType);
		return EnumEncoding.GetValue<AgentTypes>(agentType);
	}

	/// <summary>
	/// Unlike GetAgentId, a missing certificate claim yields null rather than an exception.
	/// </summary>
	public static Guid? GetCertificateId(this ClaimsPrincipal claimsPrincipal)
	{
		var certificateId = claimsPrincipal.GetClaim(OAuthClaims.CertificateId);
		return certificateId == null? null : new Guid(certificateId);
	}

	public static string? GetManagedCertificateSession(this ClaimsPrincipal claimsPrincipal)
	{
		return claimsPrincipal.GetClaim(OAuthClaims.ManagedCertificateSession);
	}

	/// <summary>
	/// Decodes the type code written by SetAuthorizedIdentificationType.
	/// </summary>
	public static IdentifierTypes GetAuthorizedIdentificationType(this ClaimsPrincipal claimsPrincipal)
	{
		var agentType = claimsPrincipal.GetClaim("authorized_identification_type");
		return EnumEncoding.GetValue<IdentifierTypes>(agentType);
	}

	public static string GetAuthorizedIdentification(this ClaimsPrincipal claimsPrincipal)
	{
		return claimsPrincipal.GetClaim("authorized_identification")!;
	}


	public static ClaimsPrincipal CreateOAuthClaimsPrincipal(string subject, Guid agentId, AgentTypes agentType)
	{
		// Create the claims-based identity that will be used by OpenIddict to generate tokens.
		var identity = new ClaimsIdentity(OpenIddict.Server.AspNetCore.OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);

		// Add the claims that will be persisted in the tokens (use the user identifier as the subject identifier).

		identity.SetSubject(subject);
		identity.SetAgentId(agentId);
		identity.SetAgentType(agentType);
		// Destinations are set after the three claims above so that all of them go into the access
		// token.
		identity.SetAccessTokenDestination();

		// Create a new ClaimsPrincipal containing the claims that
		// will be used to create an id_token, a token or a code.
		var principal = new ClaimsPrincipal(identity);

		// This overload always grants only the Certificates scope.
		var scopeCode = EnumEncoding.GetCode(Scopes.Certificates);
		principal.SetScope(scopeCode);

		return principal;
	}

	public static ClaimsPrincipal CreateOAuthClaimsPrincipal(PscAuthorization authorization, string managedCertificateSession)
	{
		// Create the claims-based identity that will be used by OpenIddict to generate tokens.
		var identity = new ClaimsIdentity(OpenIddict.Server.AspNetCore.OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);

		// Add the claims that will be persisted in the tokens (use the user identifier as the subject identifier).

		identity.SetSubject(authorization.Subject);
		// Requires a user id: Nullable.Value throws InvalidOperationException when UserId is null.
		identity.SetAgentId(authorization.UserId!.Value);
		identity.SetAgentType(AgentTypes.User);
		identity.SetCertificateId(authorization.CertificateId);
		identity.SetManagedCertificateSession(managedCertificateSession);
		identity.SetAuthorizedIdentificationType(authorization.AuthorizedIdentifierType);
		identity.SetAuthorizedIdentification(authorization.AuthorizedIdentifier!);
		// Runs last so all seven claims added above get the access token destination.
		identity.SetAccessTokenDestination();

		// Create a new ClaimsPrincipal containing the claims that
		// will be used to create an id_token, a token or a code.
		var principal = new ClaimsPrincipal(identity);

		// Records the stored authorization's id on the principal.
		principal.SetAuthorizationId(authorization.Id.ToString());

		// Keeps only the authorization's first scope code; an empty scope list falls back to the
		// Certificates code.
		var scopeCode = authorization.ScopeList.FirstOrDefault() ?? EnumEncoding.GetCode(Scopes.Certificates);
		principal.SetScope(scopeCode);

		// Set the access token lifetime
		var lifetime = authorization.AccessTokenLifetime;
		// The stored lifetime is in seconds and goes through the int overload below.
		principal.SetAccessTokenLifetime(lifetime);

		return principal;
	}

	public static void SetScope(this ClaimsPrincipal claimsPrincipal, string scope)
	{
		// Replaces whatever scopes the principal had with this single one.
		claimsPrincipal.SetScopes(new List<string> { scope });
	}

	public static void SetAccessTokenLifetime(this ClaimsPrincipal claimsPrincipal, int lifetime)
	{
		// Set the access token lifetime
		TimeSpan lifetimeSpan = TimeSpan.FromSeconds(lifetime);
		// Converts seconds to a TimeSpan for OpenIddict; for example, 900 becomes 15 minutes.
		claimsPrincipal.SetAccessTokenLifetime(lifetimeSpan);
	}


	/// <summary>
	/// Puts nothing in Items and places the two authorized-identification values in Parameters. The
	/// type is decoded and re-encoded to its code, so both claims must already be on the principal.
	/// </summary>
	public static AuthenticationProperties GetAuthenticationPropertiesForAuthorizationFlow(this ClaimsPrincipal claimsPrincipal, bool includeStatus = false)
	{
		var authenticationProperties = new AuthenticationProperties(new Dictionary<string, string?>(), new Dictionary<string, object?>
			{
				["authorized_identification_type"] = EnumEncoding.GetCode(claimsPrincipal.GetAuthorizedIdentificationType()),
				["authorized_identification"] = claimsPrincipal.GetAuthorizedIdentification(),
			});

		if (includeStatus) {
			// The status parameter holds the enum member name from ToString, not an EnumEncoding
			// code.
			authenticationProperties.Parameters.Add("status", AuthorizationRequestStatus.Authorized.ToString());
		}

		return authenticationProperties;
	}
}
