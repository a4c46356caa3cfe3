/*
 * Creates Azure blob storage providers. The logging, data protection, resource manager and shared
 * service options are given once to the constructor, and each CreateProvider call combines them
 * with the options passed in.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Commons.BlobStorage.Azure;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.BlobStorage.Azure; 

internal class AzureBlobStorageProviderFactory : IBlobStorageProviderFactory<AzureBlobStorageOptions> {

	private readonly ILoggerFactory loggerFactory;
	private readonly IDataProtectionProvider dataProtectionProvider;
	private readonly IBlobStorageResourceManager resourceManager;
	private readonly IOptions<BlobStorageServicesOptions> servicesOptions;

	public AzureBlobStorageProviderFactory(
		ILoggerFactory loggerFactory,
		IDataProtectionProvider dataProtectionProvider,
		IBlobStorageResourceManager resourceManager,
		IOptions<BlobStorageServicesOptions> servicesOptions
	) {
		this.loggerFactory = loggerFactory;
		this.dataProtectionProvider = dataProtectionProvider;
		this.resourceManager = resourceManager;
		this.servicesOptions = servicesOptions;
	}

	/// <summary>
	/// The options are wrapped in an OptionsWrapper so that the provider receives them as IOptions.
	/// Each call builds a new provider instance, and nothing is cached between calls.
	/// </summary>
	public IBlobStorageProvider CreateProvider(
		string name, AzureBlobStorageOptions options
	) => new AzureBlobStorageProvider(
		new OptionsWrapper<AzureBlobStorageOptions>(
			options
		),
		this.loggerFactory,
		this.dataProtectionProvider,
		this.resourceManager,
		this.servicesOptions
	);

}
