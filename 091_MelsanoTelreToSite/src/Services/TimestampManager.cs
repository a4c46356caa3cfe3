/*
 * Syncs the configured timestamp tiers and providers into the entity store, keeps lookup tables of
 * them in memory, and builds one named HTTP client per provider. ConfigureHttpClients runs during
 * service registration and registers a client for each configured provider; its primary handler is
 * built later by getHttpMessageHandler. Any failure during registration is stored and rethrown by
 * GetHttpClient. InitializeAsync must run before the lookup methods, which return empty or null
 * until it fills the dictionaries. GetHttpClient adds each provider's authentication headers to
 * the client the factory creates.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Service that records the timestamp providers and tiers configured in the appsettings.
/// </summary>
public class TimestampManager
{
	/// <summary>
	/// Fixed ids for the standard tier names. createOrUpdate gives a newly created tier with one of
	/// these names this id instead of a fresh one. InitializeAsync adds a placeholder for any of
	/// these ids that storage lacks.
	/// </summary>
	static readonly Dictionary<string, Guid> StandardTierIds = new(StringComparer.OrdinalIgnoreCase)
	{
		{ "Default", StandardTimestampTiers.Default },
		{ "PkiBrazil", StandardTimestampTiers.PkiBrazil },
		{ "MelsanoTest", StandardTimestampTiers.MelsanoTest }
	};

	readonly TimestampConfigurator timestampConfigurator;

	/// <summary>
	/// Set only when ConfigureHttpClients fails. GetHttpClient rethrows it, so the error surfaces
	/// when the first client is requested rather than during service registration.
	/// </summary>
	Exception? httpClientsConfigurationException;

	/// <summary>
	/// Holds every stored tier plus the standard placeholders. The enabled map holds only stored
	/// tiers whose name is in the current options, and the restricted map holds tiers flagged
	/// Restricted.
	/// </summary>
	readonly Dictionary<Guid, TimestampTier> tiersById = new();
	readonly Dictionary<Guid, TimestampTier> enabledTiersById = new();
	readonly Dictionary<Guid, TimestampTier> restrictedTiersById = new();
	/// <summary>
	/// Because the comparer ignores case, Add throws if two stored tiers have names that differ
	/// only in case. The standard placeholders are never added here.
	/// </summary>
	readonly Dictionary<string, TimestampTier> tiersByName = new(StringComparer.InvariantCultureIgnoreCase);

	readonly Dictionary<Guid, TimestampProvider> providersById = new();
	readonly Dictionary<string, TimestampProvider> providersByName = new(StringComparer.InvariantCultureIgnoreCase);
	/// <summary>
	/// Filled only for providers present in the options, so a tier with no configured provider has
	/// no key here.
	/// </summary>
	readonly Dictionary<Guid, List<TimestampProvider>> providersByTierId = new();
	/// <summary>
	/// Holds options only for configured providers. HasProvidersConfigured and the options getters
	/// depend on this.
	/// </summary>
	readonly Dictionary<Guid, TimestampProviderOptions> providerOptionsById = new();

	public TimestampManager(TimestampConfigurator timestampConfigurator)
	{
		this.timestampConfigurator = timestampConfigurator;
	}

	public void ConfigureHttpClients(IServiceCollection services)
	{
		try
		{
			var options = new TimestampOptions();
			// Builds its own options from the configurator instead of using the instance later
			// passed to InitializeAsync.
			timestampConfigurator.Configure(options);
			foreach (var provider in options.Providers)
			{
				// The name comes from getHttpClientName, and GetHttpClient must request the client
				// by that same name.
				services.AddHttpClient(getHttpClientName(provider))
					.ConfigurePrimaryHttpMessageHandler(svcs => getHttpMessageHandler(svcs, provider));
			}
		}
		catch (Exception ex)
		{
			// will be thrown later when creating the http client
			httpClientsConfigurationException = new Exception("Error on timestamp provider HTTP client configuration", ex);
		}
	}

	public async Task InitializeAsync(TimestampOptions options, IEntitiesRepository entitiesRepository)
	{
		// Tiers are staged first and passed the standard ids. Providers always get
		// repository-generated ids. Both are written by the single SaveChangesAsync call.
		createOrUpdate(entitiesRepository, options.Tiers, 
			await entitiesRepository.TimestampTiers.ToListAsync(),
			StandardTierIds);
		createOrUpdate(entitiesRepository, options.Providers, await entitiesRepository.TimestampProviders.ToListAsync());
		await entitiesRepository.SaveChangesAsync();
		// Reloading with AsNoTracking keeps the cached entities detached from the repository's
		// change tracking.
		var tiers = await entitiesRepository.TimestampTiers.AsNoTracking().ToListAsync();
		var providers = await entitiesRepository.TimestampProviders.AsNoTracking().ToListAsync();
		foreach (var tier in tiers)
		{
			this.tiersById.Add(tier.Id, tier);
			this.tiersByName.Add(tier.Name, tier);
			// This is an exact name match, unlike the case-insensitive matching in createOrUpdate.
			// It still works because createOrUpdate overwrote each stored name with the option's
			// name, including entities found through an alias.
			if (options.Tiers.Any(t => t.Name == tier.Name))
			{
				enabledTiersById.Add(tier.Id, tier);
			}
			if (tier.Restricted)
			{
				this.restrictedTiersById.Add(tier.Id, tier);
			}
		}
		// ensure standard tiers are always present
		foreach (var (name, standardId) in StandardTierIds)
		{
			if (!this.tiersById.ContainsKey(standardId))
			{
				this.tiersById.Add(standardId, new TimestampTier
				{
					Id = standardId,
					Name = name,
					DisplayName = name,
				});
			}
		}
		foreach (var provider in providers)
		{
			// A stored provider with no matching option stays listed in the lookups but gets no
			// options and no tiers.
			var providerOptions = options.Providers.FirstOrDefault(o => o.Name == provider.Name);
			if (providerOptions != null)
			{
				// timestamp provider is enabled
				var providerTiers = GetProviderTiers(providerOptions);
				
				foreach (var providerTier in providerTiers)
				{
					if (providersByTierId.TryGetValue(providerTier.Id, out var list))
					{
						list.Add(provider);
					}
					else
					{
						providersByTierId[providerTier.Id] = new List<TimestampProvider>() { provider };
					}
				}
				this.providerOptionsById.Add(provider.Id, providerOptions);
			}
			this.providersById.Add(provider.Id, provider);
			this.providersByName.Add(provider.Name, provider);
		}
	}

	/// <summary>
	/// For each option, finds the first stored entity whose name equals the option's name or one of
	/// its aliases, ignoring case. If none is found, it creates and adds one. It then overwrites
	/// the name and display name, so a match by alias renames the stored entity. For example, a new
	/// tier option named "default" gets StandardTimestampTiers.Default as its id.
	/// </summary>
	void createOrUpdate<TOption, TEntity>(IEntitiesRepository entitiesRepository,
	                                      List<TOption> options,
	                                      List<TEntity> allStoredEntities,
	                                      Dictionary<string, Guid>? standardIds = null)
		where TEntity : IConfigurableEntity, new()
		where TOption : TimestampCommonOptions
	{
		foreach (var option in options)
		{
			var storedEntity = allStoredEntities.FirstOrDefault(e =>
				e.Name.Equals(option.Name, StringComparison.OrdinalIgnoreCase)
				|| option.Aliases.Contains(e.Name, StringComparer.OrdinalIgnoreCase));
			if (storedEntity is null)
			{
				// create a new entity instance
				storedEntity = new TEntity();
				// ContainsKey uses the dictionary's case-insensitive comparer, so a name differing
				// only in case still gets the standard id.
				storedEntity.Id = standardIds?.ContainsKey(option.Name) == true
					                  ? standardIds[option.Name]
					                  : entitiesRepository.CreateId();
				entitiesRepository.AddEntity(storedEntity);
			}
			storedEntity.Name = option.Name;
			storedEntity.DisplayName = option.DisplayName;
			// Restricted is copied only when both the entity and the option are tier types.
			if (storedEntity is TimestampTier timestampTier && option is TimestampTierOptions timestampTierOption)
			{
				timestampTier.Restricted = timestampTierOption.Restricted;
			}
		}
	}

	/// <summary>
	/// Runs when the factory builds the handler for a named client. Accepting any certificate takes
	/// precedence over thumbprint pinning.
	/// </summary>
	HttpMessageHandler getHttpMessageHandler(IServiceProvider services, TimestampProviderOptions provider)
	{
		var logger = services.GetRequiredService<ILogger<TimestampManager>>();
		logger.LogInformation($"Creating handler for provider '{provider.Name}'");

		var telreToProxyOptions = services.GetRequiredService<IOptions<ProxyConfig>>();

		var handler = new HttpClientHandler
		{
			Proxy = Util.GetWebProxy(telreToProxyOptions.Value),
		};
		if (provider.DangerousAcceptAnyServerCertificate)
		{
			handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
		}
		else if (!string.IsNullOrEmpty(provider.ServerCertificateThumbprint))
		{
			handler.ServerCertificateCustomValidationCallback = (request, certificate, chain, policyErrors) =>
			{
				// we hash the certificate and check if the hash is equal to server certificate thumbprint
				var hashAlgorithm = Util.GetHashAlgorithmByLength(provider.ServerCertificateThumbprint.Length / 2);
				var hash = Convert.ToHexString(hashAlgorithm.ComputeHash(certificate.RawData));
				return provider.ServerCertificateThumbprint.Equals(hash, StringComparison.OrdinalIgnoreCase);
			};
		}

		if (provider.AuthenticationMethod == TimestampAuthenticationMethods.MutualSSL)
		{
			X509Certificate2? clientCertificate;
			// Inline PfxContent (Base64) takes precedence over PfxPath. A store thumbprint is used
			// only when neither is set, and it defaults to the CurrentUser store.
			if (!string.IsNullOrEmpty(provider.PfxContent) || !string.IsNullOrEmpty(provider.PfxPath))
			{
				var bytes = !string.IsNullOrEmpty(provider.PfxContent)
					            ? Convert.FromBase64String(provider.PfxContent)
					            : File.ReadAllBytes(provider.PfxPath);
				clientCertificate = X509CertificateLoader.LoadPkcs12(
					data: bytes,
					password: provider.PfxPassword,
					keyStorageFlags: X509KeyStorageFlags.DefaultKeySet);
			}
			else if (!string.IsNullOrEmpty(provider.CertificateThumbprint))
			{
				clientCertificate = GetStoreCertificate(provider.CertificateThumbprint, provider.CertificateStore.GetValueOrDefault(StoreLocation.CurrentUser));
			}
			else
			{
				// Thrown while the handler is being built, so it reaches the caller that creates
				// the client.
				throw new Exception($"Timestamp provider {provider.Name} configuration error: either {nameof(TimestampProviderOptions.PfxContent)}, {nameof(TimestampProviderOptions.PfxPath)} or {nameof(TimestampProviderOptions.CertificateThumbprint)} must be filled in order to use {TimestampAuthenticationMethods.MutualSSL} authentication");
			}
			handler.ClientCertificates.Add(clientCertificate);
		}
		return handler;
	}

	public HttpClient GetHttpClient(IHttpClientFactory httpClientFactory, TimestampProviderOptions provider)
	{
		if (httpClientsConfigurationException is not null) throw httpClientsConfigurationException;

		// Headers are set on DefaultRequestHeaders of the client just created by the factory,
		// which returns a new HttpClient on each call.
		var client = httpClientFactory.CreateClient(getHttpClientName(provider));
		switch (provider.AuthenticationMethod)
		{
			case TimestampAuthenticationMethods.None:
				break;
			case TimestampAuthenticationMethods.OAuthBearerToken:
			{
				if (string.IsNullOrEmpty(provider.BearerToken))
				{
					throw new Exception($"Timestamp provider {provider.Name} configuration error: the {nameof(TimestampProviderOptions.BearerToken)} must be filled in order to use {TimestampAuthenticationMethods.OAuthBearerToken} authentication");
				}
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", provider.BearerToken);
				break;
			}
			case TimestampAuthenticationMethods.ApiKey:
			{
				if (string.IsNullOrEmpty(provider.ApiKey))
				{
					throw new Exception($"Timestamp provider {provider.Name} configuration error: the {nameof(TimestampProviderOptions.ApiKey)} must be filled in order to use {TimestampAuthenticationMethods.ApiKey} authentication");
				}
				client.DefaultRequestHeaders.Add("X-Api-Key", provider.ApiKey);
				break;
			}
			case TimestampAuthenticationMethods.CustomAuthorizationHeader:
			{
				if (string.IsNullOrEmpty(provider.AuthorizationHeader))
				{
					throw new Exception($"Timestamp provider {provider.Name} configuration error: the {nameof(TimestampProviderOptions.AuthorizationHeader)} must be filled in order to use {TimestampAuthenticationMethods.CustomAuthorizationHeader} authentication");
				}
				client.DefaultRequestHeaders.Add("Authorization", provider.AuthorizationHeader);
				break;
			}
			case TimestampAuthenticationMethods.BasicAuthentication:
			{
				if (string.IsNullOrEmpty(provider.Username) || string.IsNullOrEmpty(provider.Password))
				{
					throw new Exception($"Timestamp provider {provider.Name} configuration error: both {nameof(TimestampProviderOptions.Username)} and {nameof(TimestampProviderOptions.Password)} must be filled in order to use {TimestampAuthenticationMethods.BasicAuthentication} authentication");
				}
				// Encodes "username:password" as UTF-8, then Base64, as the Basic scheme requires.
				var base64Credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{provider.Username}:{provider.Password}"));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials);
				break;
			}
			// Nothing to add here because the client certificate was attached to the handler.
			case TimestampAuthenticationMethods.MutualSSL:
				{
					break;
				}
			default:
				// Reached for enum values not listed above.
				throw new NotSupportedException($"Unsupported authentication type: {provider.AuthenticationMethod}");
		}

		return client;
	}

	static string getHttpClientName(TimestampProviderOptions provider)
	{
		return $"TimestampProvider:{provider.Name}";
	}

	/// <summary>
	/// Searches the personal ("My") store at the given location and returns the first certificate
	/// whose thumbprint matches, ignoring case. The finally block closes the store even when
	/// returning from inside the loop. It throws if nothing matches.
	/// </summary>
	public static X509Certificate2 GetStoreCertificate(string thumbprint, StoreLocation storeLocation)
	{
		var certStore = new X509Store(StoreName.My, storeLocation);
		certStore.Open(OpenFlags.ReadOnly);
		try
		{
			foreach (var cert in certStore.Certificates)
			{
				if (cert.Thumbprint.Equals(thumbprint, StringComparison.OrdinalIgnoreCase))
				{
					return cert;
				}
			}
		}
		finally
		{
			certStore.Close();
		}
		throw new Exception($"No certificate was found on {storeLocation} store with thumbprint {thumbprint}");
	}

	public List<TimestampProvider> GetTierProviders(TimestampTier tier)
	{
		// Returns null for a tier without configured providers, whereas GetRequiredTierProviders
		// throws in that case.
		return providersByTierId.GetValueOrDefault(tier.Id);
	}

	/// <summary>
	/// Gets all tier providers or throws an exception if there are none.
	/// </summary>
	public List<TimestampProvider> GetRequiredTierProviders(TimestampTier tier)
	{
		if (!providersByTierId.TryGetValue(tier.Id, out var providers)) throw new Exception($"Timestamp tier {tier.Name} has no providers configured");
		return providers;
	}

	public TimestampProviderOptions? GetProviderOptionsById(Guid id)
	{
		return providerOptionsById.TryGetValue(id, out var options) ? options : null;
	}

	public bool TierHasProviders(Guid tierId)
	{
		return providersByTierId.ContainsKey(tierId);
	}

	public bool IsTierEnabled(Guid id)
	{
		return enabledTiersById.ContainsKey(id);
	}

	public bool IsTierRestricted(Guid id)
	{
		return restrictedTiersById.ContainsKey(id);
	}

	public bool HasProvidersConfigured()
	{
		return providerOptionsById.Any();
	}

	public TimestampProviderOptions GetProviderOptions(TimestampProvider provider)
	{
		// Returns null for a provider that is not in the current options, despite the non-nullable
		// return type.
		return providerOptionsById.GetValueOrDefault(provider.Id);
	}

	public List<TimestampTier> GetProviderTiers(TimestampProviderOptions providerOptions)
	{
		// A null tier list means the provider serves all enabled tiers. Each listed name must
		// already be in tiersByName.
		return providerOptions.GetTierList()?.ConvertAll(tierName => tiersByName[tierName]) ?? ListEnabledTiers();
	}

	public TimestampProviderOptions GetRequiredProviderOptions(TimestampProvider provider)
	{
		if (!providerOptionsById.TryGetValue(provider.Id, out var options))
		{
			throw new Exception($"Timestamp provider is not configured: {provider.Id}");
		}
		return options;
	}

	public List<TimestampTier> ListAllTiers()
	{
		return tiersById.Values.ToList();
	}

	public List<TimestampTier> ListEnabledTiers()
	{
		return enabledTiersById.Values.ToList();
	}

	public List<TimestampTier> ListRestrictedTiers()
	{
		return restrictedTiersById.Values.ToList();
	}

	public TimestampTier? GetTier(Guid id)
	{
		return tiersById.GetValueOrDefault(id);
	}

	public TimestampTier? GetTierByName(string name)
	{
		return tiersByName.GetValueOrDefault(name);
	}

	public List<TimestampProvider> ListProviders()
	{
		return providersById.Values.ToList();
	}

	public TimestampProvider? GetProvider(Guid id)
	{
		return providersById.GetValueOrDefault(id);
	}

	public TimestampProvider? GetProviderByName(string name)
	{
		return providersByName.GetValueOrDefault(name);
	}
}
