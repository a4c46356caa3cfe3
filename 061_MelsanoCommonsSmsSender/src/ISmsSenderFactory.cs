using System.Collections.Generic;

namespace Melsano.Commons.SmsSender;

/// <summary>
/// Senders are created per call, so callers should not expect a cached instance to be handed back.
/// </summary>
public interface ISmsSenderFactory
{
    /// <summary>
    /// Create a SMS sender that use the default provider
    /// </summary>
    ISmsSender CreateSender();

    /// <summary>
    /// Create a SMS sender with a specific provider
    /// </summary>
    /// <param name="name">Name of the provider</param>
    ISmsSender CreateSender(string name);

    /// <summary>
    /// Create a SMS sender for each provider available
    /// </summary>
    List<ISmsSender> CreateAllSenders();
}
