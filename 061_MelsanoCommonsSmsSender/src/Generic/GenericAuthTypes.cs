namespace Melsano.Commons.SmsSender.Generic;

/// <summary>
/// Types of Authentication
/// </summary>
public enum GenericAuthTypes : int
{
    /// <summary>
    /// The default value, so options that never set a type send no credentials.
    /// </summary>
    NoAuth,

    Basic,

    Bearer,

    ApiKey
}
