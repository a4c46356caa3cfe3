/*
 * Registers the Azure provider factory with the blob storage builder under the key "Azure", and
 * can also register a setup callback for its options.
 */
using System;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.BlobStorage.Azure;

namespace Microsoft.Extensions.DependencyInjection;

public static class BlobStorageBuilderAzureExtensions {

	public static IBlobStorageBuilder AddAzure(
		this IBlobStorageBuilder blobStorageBuilder,
		Action<AzureBlobStorageOptions> setupAction = null
	) {
		// If the callback is null, only the factory is registered and no options setup is added.
		if (setupAction != null)
			blobStorageBuilder.Services.Configure(setupAction);

		blobStorageBuilder.AddProviderFactory<
			AzureBlobStorageOptions,
			AzureBlobStorageProviderFactory
		>(
			"Azure"
		);

		return blobStorageBuilder;
	}

}
