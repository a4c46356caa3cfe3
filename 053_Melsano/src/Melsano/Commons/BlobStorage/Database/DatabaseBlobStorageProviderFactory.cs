/*
 * Builds a database blob provider from given options, giving each provider its own context created
 * from those options, an options wrapper, a typed logger and the shared resource manager.
 */
using Melsano.Commons.BlobStorage.Database.Entities;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.BlobStorage.Database;

internal class DatabaseBlobStorageProviderFactory : IBlobStorageProviderFactory<DatabaseBlobStorageOptions>
{
	private readonly ILoggerFactory loggerFactory;
	private readonly IBlobStorageResourceManager resourceManager;

	public DatabaseBlobStorageProviderFactory(ILoggerFactory loggerFactory, IBlobStorageResourceManager resourceManager)
	{
		this.loggerFactory = loggerFactory;
		this.resourceManager = resourceManager;
	}
	
	public IBlobStorageProvider CreateProvider(string name, DatabaseBlobStorageOptions options)
	{
		// A new context is created on every call, so providers never share tracking state.
		return new DatabaseBlobStorageProvider(BlobStorageDbContext.Create(options, loggerFactory),
			new OptionsWrapper<DatabaseBlobStorageOptions>(options), loggerFactory.CreateLogger<DatabaseBlobStorageProvider>(),
			resourceManager);
	}
}
