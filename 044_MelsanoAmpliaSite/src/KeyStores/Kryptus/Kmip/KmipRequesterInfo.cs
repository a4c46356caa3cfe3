namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Types of requestes info
/// </summary>
public enum KmipRequesterInfo
{
    /// <summary>
    /// Selects which requester field to query.
    /// </summary>
    UserName = 1,
    Type = 2,
    ActiveStatus = 3
}
