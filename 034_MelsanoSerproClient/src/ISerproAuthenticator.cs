/*
 * Supplies an access token string asynchronously for use in outgoing requests.
 */
using System.Threading.Tasks;

namespace Melsano.SerproClient;

public interface ISerproAuthenticator
{
    Task<string> GetTokenAsync();
}
