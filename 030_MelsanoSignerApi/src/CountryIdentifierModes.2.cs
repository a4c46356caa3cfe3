using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api;

/// <summary>
/// Represents the modes for country-specific identifier checks.
/// </summary>
public enum CountryIdentifierModes
{
    /// <summary>
    /// Unique mode.
    /// </summary>
    Unique,

    /// <summary>
    /// Non-unique mode.
    /// </summary>
    NonUnique,

    /// <summary>
    /// Nullable mode.
    /// </summary>
    Nullable,

    /// <summary>
    /// Nullable and unique mode.
    /// </summary>
    NullableUnique
}
