/*
 * An operation run against a key store CSP with key parameters and a legacy PIN, which carries a
 * name and event data.
 */
using System.Threading.Tasks;

using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.KeyStores;

namespace Melsano.Amplia.Site.Services
{
	public interface IKeyUsageOperation<TResult>
	{ 
		string Name { get; }

		EventIds EventId { get; }
		EventTypes EventType { get; }
		string EventDetails { get; }

		Task<TResult> PerformOperationAsync(IKeyStoreCsp csp, KeyStoreParameters keyParams, string legacyPin);
	}
}
