/*
 * Registers the database blob provider under the name "Database", first applying the optional
 * setup action to DatabaseBlobStorageOptions, and returns the builder for chaining.
 */
using System;

using Microsoft.Extensions.DependencyInjection;

using Melsano.Commons.BlobStorage;
using Melsano.Commons.BlobStorage.Database;

namespace Microsoft.Extensions.DependencyInjection
{
	public static class BlobStorageBuilderAzureExtensions
	{
		public static IBlobStorageBuilder AddDatabase(this IBlobStorageBuilder blobStorageBuilder, Action<DatabaseBlobStorageOptions> setupAction = null)
		{
			if (setupAction != null)
				blobStorageBuilder.Services.Configure(setupAction);
			blobStorageBuilder.AddProviderFactory<DatabaseBlobStorageOptions, DatabaseBlobStorageProviderFactory>("Database");
			return blobStorageBuilder;
		}
	}
}
