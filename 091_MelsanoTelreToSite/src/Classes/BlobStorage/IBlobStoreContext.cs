/*
 * Disposable data context holding the StoredBlobs set, with both synchronous and asynchronous
 * save.
 */
using System;
using System.Data.Entity;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes.BlobStorage {
	public interface IBlobStoreContext : IDisposable {

		DbSet<StoredBlob> StoredBlobs { get; set; }

		int SaveChanges();
		Task<int> SaveChangesAsync();
	}
}
