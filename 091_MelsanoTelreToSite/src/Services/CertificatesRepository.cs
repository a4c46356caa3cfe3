/*
 * Serves certificate bytes from blob storage through an in-memory cache, and finds certificate
 * entities by id or by SHA-256 thumbprint, throwing a CertificateNotFound ApiException when none
 * exists. GetOrCreateEntityAsync returns the existing entity or creates one. Creation writes the
 * entity through a repository from a fresh DI scope and stores the encoded certificate as a blob
 * under the new id. If a concurrent writer already saved the same thumbprint, the duplicate blob
 * is deleted. Either way, the result is read back through the request's own repository.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using Certificate = Melsano.TelreTo.Site.Entities.Certificate;

namespace Melsano.TelreTo.Site.Services
{
	public class CertificatesRepository
	{
		private BlobStorage blobStorage;
		private IMemoryCache memoryCache;
		private IOptions<AppGeneralConfig> appConfig;
		private ILogger<CertificatesRepository> logger;
		private EntitiesRepository entitiesRepository;
		private IServiceProvider serviceProvider;

		public CertificatesRepository(BlobStorage blobStorage, IMemoryCache memoryCache, IOptions<AppGeneralConfig> appConfig, ILogger<CertificatesRepository> logger, EntitiesRepository entitiesRepository, IServiceProvider serviceProvider)
		{
			this.blobStorage = blobStorage;
			this.memoryCache = memoryCache;
			this.appConfig = appConfig;
			this.logger = logger;
			this.entitiesRepository = entitiesRepository;
			this.serviceProvider = serviceProvider;
		}

		/// <summary>
		/// The cache key is just the id string. Expiration is set only when the entry is first
		/// loaded, so the storeInCaCache flag of the first caller decides how long the entry lives.
		/// Later calls get the cached bytes whatever flag they pass.
		/// </summary>
		public Task<byte[]> GetContentAsync(Guid id, bool storeInCaCache = false)
		{
			return memoryCache.GetOrCreateAsync(id.ToString(), async entry =>
			{
				var content = await blobStorage.GetAsync(BlobStorageFolders.Certificates, id);
				entry.SetAbsoluteExpiration(storeInCaCache ? appConfig.Value.CACertificateCacheDuration : appConfig.Value.EndUserCertificateCacheDuration);
				return content;
			});
		}

		/// <summary>
		/// This takes two steps: the thumbprint resolves to the entity, then its id keys the
		/// content cache. The content is cached with the end-user duration.
		/// </summary>
		public async Task<byte[]> GetContentBySha256Async(string thumbprintSha256)
		{
			var cert = await GetRequiredCertificateBySha256Async(thumbprintSha256);
			return await GetContentAsync(cert.Id);
		}

		public async Task<Certificate> GetRequiredCertificateAsync(Guid id)
		{
			return await entitiesRepository.GetCertificateAsync(id) ?? throw new ApiException(Api.ErrorCodesV2.CertificateNotFound, $"Certificate not found: {id}");
		}

		public async Task<Certificate> GetRequiredCertificateBySha256Async(string thumbprintSha256)
		{
			return await entitiesRepository.GetCertificateBySha256Async(thumbprintSha256) ?? throw new ApiException(Api.ErrorCodesV2.CertificateNotFound, $"Certificate not found: {thumbprintSha256}");
		}

		public async Task<Certificate> GetOrCreateEntityAsync(PKCertificate certObj)
		{
			// The hex form of the SHA-256 thumbprint is the lookup key, and it is also the value
			// the unique constraint checks on save.
			var thumbprint = EngineUtil.ConvertToHexString(certObj.ThumbprintSHA256);

			// get entity
			var certEntity = await entitiesRepository.GetCertificateBySha256Async(thumbprint);
			if (certEntity is null)
			{
				// missing => create entity on a separate context instance to try to minimize risk of exception/rollback on unique constraint violation
				certEntity = await createEntityOnDetachedContextAsync(certObj, thumbprint); // should not return null, so we can ignore nullability warnings
			}
			return certEntity;
		}

		private async Task<Certificate> createEntityOnDetachedContextAsync(PKCertificate certObj, string thumbprint)
		{
			// we use a separate DbContext here to minimize risk of breaking the request DbContext if we get a unique constraint violation
			// (we must delete blobs manually on this case)
			using (var scope = serviceProvider.CreateScope())
			{
				var detachedEntitiesRepository = scope.ServiceProvider.GetRequiredService<EntitiesRepository>(); // this is the only (new) code here compared to simply handling the exception on the main DbContext
				// The id is assigned before saving so that the blob can be stored under the same
				// id as the entity.
				var certEntity = new Certificate { Id = detachedEntitiesRepository.CreateId() };
				certEntity.FillFrom(certObj);
				detachedEntitiesRepository.AddEntity(certEntity);
				// The blob is written before SaveChanges. The catch below removes it when another
				// row with this thumbprint won the race. Other exceptions leave the scope
				// unhandled.
				await blobStorage.PutAsync(BlobStorageFolders.Certificates, certEntity.Id, certObj.EncodedValue);
				try
				{
					await detachedEntitiesRepository.SaveChangesAsync();
				}
				catch (Exception ex) when (ex is DbUpdateException && ex.IsUniqueViolationSqlException())
				{
					logger.LogInformation(ex, "Duplicate thumbprint key value violation ignored on certificate entity creation: {CertThumbprint}", thumbprint);
					await blobStorage.DeleteAsync(BlobStorageFolders.Certificates, certEntity.Id);
					// continue anyway
				}
			}

			// This read goes through the request's repository, not the detached one. After a
			// success or an ignored duplicate, it finds whichever row now holds the thumbprint. If
			// none is visible, it throws InvalidOperationException.
			return await entitiesRepository.GetCertificateBySha256Async(thumbprint) ?? throw new InvalidOperationException();
		}
	}
}
