/*
 * Saves a CSR string under an id, returning blob info, and reads it back.
 */
using System;
using System.Threading.Tasks;

using Melsano.Commons.BlobStorage;

namespace Melsano.Amplia.Site.Services {
    public interface IKeyCsrStore {
		Task<BlobInfo> PutAsync(Guid id, string csr);
		Task<string> GetAsync(Guid id);
	}
}
