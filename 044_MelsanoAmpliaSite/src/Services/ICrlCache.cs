/*
 * Caches CRL bytes per repository name; TryGet reports a hit as bool.
 */
namespace Melsano.Amplia.Site.Services {
    public interface ICrlCache {
		void Put(string repositoryName, byte[] crlContent);
		bool TryGet(string repositoryName, out byte[] crlContent);
    }

}
