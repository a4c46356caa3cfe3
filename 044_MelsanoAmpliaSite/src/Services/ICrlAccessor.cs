/*
 * Fetches CRL bytes asynchronously for a repository given by name.
 */
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Services {
    public interface ICrlAccessor {
        Task<byte[]> GetAsync(string repositoryName);
    }
}
