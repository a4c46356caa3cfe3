/*
 * Generic cache contract keyed by S, with add, get and update from a concurrent dictionary.
 */
using System.Collections.Concurrent;
using System.Web;

namespace Melsano.TelreTo.Site.Classes.Cache {
	public interface ICacheProvider<S, T> {
		void Add(S key, T value);
		T Get(S key);

		void Update(ConcurrentDictionary<S, T> cache);
	}
}
