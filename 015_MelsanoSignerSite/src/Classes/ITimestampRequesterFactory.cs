/*
 * Factory abstraction whose Create method returns an ITimestampRequester.
 */
using Melsano.Pki;

namespace Melsano.Signer.Site.Classes
{
    public interface ITimestampRequesterFactory
    {
        ITimestampRequester Create();
    }
}
