/*
 * Builds Azure TokenCredential objects from an AzureCredentialRequest and caches one per tenant,
 * app and authentication mode for the life of the factory instance. GetCredential resolves the
 * mode and builds a cache key. Only on a cache miss does it call createCredential, which picks the
 * credential type and routes its HTTP traffic through a named client from IHttpClientFactory.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Azure.Core;
using Azure.Core.Pipeline;
using Azure.Identity;
using Microsoft.Extensions.Logging;

namespace Melsano.Amplia.Site.Services
{
	public class AzureCredentialFactory : IAzureCredentialFactory
	{
		/// <summary>
		/// Tenant given to the certificate and secret credentials when the request has no TenantId.
		/// </summary>
		private const string MultiTenant = "organizations";

		private readonly IHttpClientFactory httpClientFactory;
		private readonly ILogger<AzureCredentialFactory> logger;
		private readonly ConcurrentDictionary<string, TokenCredential> credentials = new();

		private enum CredentialMode
		{
			Certificate,
			AppKey,
			ManagedIdentity,
		}

		public AzureCredentialFactory(IHttpClientFactory httpClientFactory, ILogger<AzureCredentialFactory> logger)
		{
			this.httpClientFactory = httpClientFactory;
			this.logger = logger;
		}

		public TokenCredential GetCredential(AzureCredentialRequest request)
		{
			var mode = resolveMode(request);
			var certPart = mode == CredentialMode.Certificate ? "cert:" + request.CertThumb : mode.ToString();
			// The AppKey value is not part of the key, so requests differing only in AppKey share
			// one cached credential; a null TenantId makes the key start with a colon, e.g.
			// ":app1:ManagedIdentity".
			var cacheKey = $"{request.TenantId}:{request.AppId}:{certPart}";

			// On concurrent misses for the same key, ConcurrentDictionary may run createCredential
			// more than once, but it stores and returns a single result.
			return credentials.GetOrAdd(cacheKey, _ => createCredential(request, mode));
		}

		/// <summary>
		/// Patterns are checked in order, so UseManagedIdentity beats a thumbprint and a thumbprint
		/// beats an app key; a null or empty string does not match the Length pattern.
		/// </summary>
		private static CredentialMode resolveMode(AzureCredentialRequest request) => request switch
		{
			{ UseManagedIdentity: true } => CredentialMode.ManagedIdentity,
			{ CertThumb.Length: > 0 } => CredentialMode.Certificate,
			{ AppKey.Length: > 0 } => CredentialMode.AppKey,
			_ => throw new InvalidOperationException(
				"Invalid Azure Key Vault credential configuration: " +
				"one of CertThumb, AppKey, or UseManagedIdentity must be specified"
			)
		};

		private TokenCredential createCredential(AzureCredentialRequest request, CredentialMode mode)
		{
			// resolveMode has already chosen Certificate, so an app key set alongside a thumbprint
			// is only reported here and then unused.
			if (mode == CredentialMode.Certificate && !string.IsNullOrEmpty(request.AppKey))
			{
				logger.LogWarning(
					"Azure Key Vault credential configuration for AppId {AppId} specifies both a certificate (CertThumb) and an app key (AppKey); " +
					"the certificate takes precedence and the app key is ignored.",
					request.AppId);
			}

			var transport = new HttpClientTransport(httpClientFactory.CreateClient("AzureCredentialFactory"));
			var hasTenant = !string.IsNullOrEmpty(request.TenantId);
			var tenantOrCommon = hasTenant ? request.TenantId : MultiTenant;

			switch (mode)
			{
				case CredentialMode.Certificate:
					var certOptions = new ClientCertificateCredentialOptions { Transport = transport };
					if (!hasTenant)
					{
						// Without a tenant, "*" lets the credential obtain tokens for any tenant,
						// not only the "organizations" tenant it was built with.
						certOptions.AdditionallyAllowedTenants.Add("*");
					}
					var cert = loadCertificate(request.CertThumb!);
					return new ClientCertificateCredential(tenantOrCommon, request.AppId, cert, certOptions);
				case CredentialMode.AppKey:
					var secretOptions = new ClientSecretCredentialOptions { Transport = transport };
					if (!hasTenant)
					{
						secretOptions.AdditionallyAllowedTenants.Add("*");
					}
					return new ClientSecretCredential(tenantOrCommon, request.AppId, request.AppKey, secretOptions);
				default:
					// The managed identity path gets TenantId only when the request has one;
					// tenantOrCommon is not used in this branch.
					var defOptions = new DefaultAzureCredentialOptions { Transport = transport };
					if (hasTenant)
					{
						defOptions.TenantId = request.TenantId;
					}
					else
					{
						defOptions.AdditionallyAllowedTenants.Add("*");
					}
					return new DefaultAzureCredential(defOptions);
			}
		}

		/// <summary>
		/// Loads a certificate by thumbprint from CurrentUser\My, including its private key.
		/// </summary>
		private static X509Certificate2 loadCertificate(string certThumb)
		{
			// validOnly is false, so expired or otherwise invalid certificates also match; if
			// several match, the first is returned.
			using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);
			var certificates = store.Certificates
				.Find(X509FindType.FindByThumbprint, certThumb, validOnly: false);

			if (certificates.Count == 0)
			{
				throw new Exception("No certificate was found with thumbprint \"" + certThumb + "\" on the current user's personal certificate store");
			}

			return certificates[0];
		}
	}
}
