using Melsano.Cloudhub.Client;

namespace Melsano.Cloudhub.ClientCore
{
    /// <summary>
    /// Represents the options used by <see cref="CloudhubService"/>.
    /// </summary>
    public class CloudhubOptions : CloudhubClientOptions
    {
    }
}
