using Melsano.Cloudhub.Client;

namespace Melsano.Cloudhub.ClientCore
{
    /// <summary>
    /// The Cloudhub client as registered in the service collection.
    /// </summary>
    public interface ICloudhubService : ICloudhubClient
    {
    }
}
