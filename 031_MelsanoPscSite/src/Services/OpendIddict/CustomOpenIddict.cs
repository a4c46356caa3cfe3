/*
 * Registers OpenIddict core, server and validation services, backed by the Entity Framework Core
 * stores in AppDbContext. It collects configuration errors instead of throwing them at once.
 * AddCustomOpenIddict creates one OpenIddictConfigurator, registers it as a singleton and runs
 * ConfigureServices on it. Each builder callback catches its own exceptions into the
 * configurator's shared list. EnsureConfiguredSuccessfully must then be called on that same
 * instance to surface any failures; until it is, a broken setup goes unreported.
 */
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using OpenIddict.Core;
using OpenIddict.Server;
using OpenIddict.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Psc.Site.Services.OpendIddict;

public static class CustomOpenIddict
{
	/// <summary>
	/// The generic constraints tie the four entity types to each other and to one key type, so
	/// every OpenIddict store works on the same custom entity set.
	/// </summary>
	public static IServiceCollection AddCustomOpenIddict<TApplication, TAuthorization, TScope, TToken, TKey>(this IServiceCollection services, IConfiguration configuration)
		where TApplication : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreApplication<TKey, TAuthorization, TToken>
		where TAuthorization : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreAuthorization<TKey, TApplication, TToken>
		where TScope : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreScope<TKey>
		where TToken : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreToken<TKey, TApplication, TAuthorization>
		where TKey : IEquatable<TKey>
	{
		var openiddictConfiguretor = new OpenIddictConfigurator();
		// Registering the instance lets later code resolve the configurator that holds the errors
		// collected during the call below and check them.
		services.AddSingleton(openiddictConfiguretor);
		openiddictConfiguretor.ConfigureServices<TApplication, TAuthorization, TScope, TToken, TKey>(services, configuration);

		return services;
	}
}

public class OpenIddictConfigurator
{
	/// <summary>
	/// Shared by all three builder callbacks. It is only ever added to, so it holds every failure
	/// from a ConfigureServices run.
	/// </summary>
	private readonly List<Exception> configurationExceptions = new List<Exception>();

	public IServiceCollection ConfigureServices<TApplication, TAuthorization, TScope, TToken, TKey>(IServiceCollection services, IConfiguration configuration)
		where TApplication : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreApplication<TKey, TAuthorization, TToken>
		where TAuthorization : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreAuthorization<TKey, TApplication, TToken>
		where TScope : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreScope<TKey>
		where TToken : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreToken<TKey, TApplication, TAuthorization>
		where TKey : IEquatable<TKey>
	{
		// The callbacks run in this order: core, then server, then validation. A failure in one is
		// recorded and does not stop the others.
		services
			.AddOpenIddict()
			.AddCore(coreBuilder<TApplication, TAuthorization, TScope, TToken, TKey>)
			.AddServer(builder => serverBuilder(builder, configuration))
			.AddValidation(validationBuilder);

		return services;
	}
	
	/// <summary>
	/// Maps OpenIddict onto AppDbContext and replaces its default entities with the generic types,
	/// so the stores read and write the custom tables.
	/// </summary>
	private void coreBuilder<TApplication, TAuthorization, TScope, TToken, TKey>(OpenIddictCoreBuilder builder)
		where TApplication : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreApplication<TKey, TAuthorization, TToken>
		where TAuthorization : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreAuthorization<TKey, TApplication, TToken>
		where TScope : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreScope<TKey>
		where TToken : OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreToken<TKey, TApplication, TAuthorization>
		where TKey : IEquatable<TKey>
	{
		try
		{
			// Configure OpenIddict to use the Entity Framework Core stores and entities.
			builder.UseEntityFrameworkCore()
				.UseDbContext<AppDbContext>()
				.ReplaceDefaultEntities<TApplication, TAuthorization, TScope, TToken, TKey>();
		}
		catch (Exception e)
		{
			// The exception is stored rather than rethrown; it becomes visible only through
			// EnsureConfiguredSuccessfully.
			configurationExceptions.Add(e);
		}
	}

	/// <summary>
	/// All steps share one try block, so a throwing step skips every step after it. For example, a
	/// missing certificate also leaves scopes and the ASP.NET Core host unregistered.
	/// </summary>
	private void serverBuilder(OpenIddictServerBuilder builder, IConfiguration configuration)
	{
		try
		{
			// Enable the token endpoint.
			builder.SetTokenEndpointUris("v0/oauth/token", "v0/oauth/client_token",
				"api/authorizations/completion");
			// Two authorization endpoint paths are served, alongside the three token endpoint
			// paths above.
			builder.SetAuthorizationEndpointUris("v0/oauth/authorize", "v0/oauth/complete-authorize");
			builder.AllowClientCredentialsFlow();

			builder.AllowAuthorizationCodeFlow()
				.RequireProofKeyForCodeExchange();

			// Enables a non-standard grant type named "direct" in addition to client credentials
			// and PKCE-protected authorization code.
			builder.AllowCustomFlow("direct");

			builder.AddEventHandler(
				UseFirstRedirectUriIfNull.Descriptor); // This implementation is required for OpenIdDict to work with the implementation of HandlePublicClientAuthorizationCodeFlowUsage
			// This handler's order is one less than UseFirstRedirectUriIfNull's, so it runs first.
			// For public code-flow clients it supplies a default redirect URI and flags it as
			// validated in the transaction.
			builder.AddEventHandler(HandlePublicClientAuthorizationCodeFlowUsage.Descriptor);
			// The built-in client redirect URI check is removed and ValidateRegisteredRedirectUri
			// is added in its place.
			builder.RemoveEventHandler(OpenIddictServerHandlers.Authentication.ValidateClientRedirectUri.Descriptor);
			builder.AddEventHandler(ValidateRegisteredRedirectUri.Descriptor);

			// Throws when no certificate source is configured; the catch below records that
			// exception.
			setCertificates(builder, configuration);

			// Access tokens are signed but not encrypted.
			builder.DisableAccessTokenEncryption();

			builder.RegisterScopes(Utils.GetScopes().ToArray());
			// Register the ASP.NET Core host and configure the ASP.NET Core options.
			builder.UseAspNetCore().EnableTokenEndpointPassthrough().EnableAuthorizationEndpointPassthrough();
		}
		catch (Exception e)
		{
			configurationExceptions.Add(e);
		}
	}

	/// <summary>
	/// Sources are tried in this order: store thumbprint, then PFX content, then PFX file path.
	/// Whichever is found is used for both signing and encryption.
	/// </summary>
	private OpenIddictServerBuilder setCertificates(OpenIddictServerBuilder builder, IConfiguration configuration)
	{
		var signingCertConfig = new SigningCertificateConfig();
		configuration.GetSigningCertificateSection()
			.Bind(signingCertConfig);

		if (!string.IsNullOrEmpty(signingCertConfig.Thumbprint))
				{
					builder
						.AddSigningCertificate(
							signingCertConfig.Thumbprint,
							signingCertConfig.X509StoreName,
							signingCertConfig.X509StoreLocation
						)
						.AddEncryptionCertificate(
							signingCertConfig.Thumbprint,
							signingCertConfig.X509StoreName,
							signingCertConfig.X509StoreLocation
						);
				}
				else if (!string.IsNullOrEmpty(signingCertConfig.PfxPath) ||
				         !string.IsNullOrEmpty(signingCertConfig.PfxContent))
				{
					// When both are set, the base64 PfxContent wins over PfxPath.
					var certBytes = !string.IsNullOrEmpty(signingCertConfig.PfxContent)
						? Convert.FromBase64String(signingCertConfig.PfxContent)
						: System.IO.File.ReadAllBytes(signingCertConfig.PfxPath);

					// A missing password is passed as an empty string.
					var cert = new X509Certificate2(certBytes, signingCertConfig.PfxPassword ?? "");
					builder
						.AddSigningCertificate(cert)
						.AddEncryptionCertificate(cert);
				}
				else
				{
					throw new Exception($"No signing certificate was provided");
				}

				return builder;
	}
	
	

	/// <summary>
	/// Token validation uses the settings of the local OpenIddict server and also checks
	/// authorization and token entries in the store.
	/// </summary>
	private void validationBuilder(OpenIddictValidationBuilder builder)
	{
		try
		{
			// Register the ASP.NET Core host.
			builder.UseLocalServer();
			builder
				.EnableAuthorizationEntryValidation()
				.EnableTokenEntryValidation()
				.UseAspNetCore();
		}
		catch (Exception e)
		{
			configurationExceptions.Add(e);
		}
	}

	/// <summary>
	/// Does nothing when no errors were recorded. A single error is rethrown as it is; two or more
	/// are wrapped in one AggregateException.
	/// </summary>
	public void EnsureConfiguredSuccessfully()
	{
		if (configurationExceptions.Any())
			throw configurationExceptions.Count == 1 ? configurationExceptions[0] : new AggregateException(configurationExceptions);
	}
	
}
