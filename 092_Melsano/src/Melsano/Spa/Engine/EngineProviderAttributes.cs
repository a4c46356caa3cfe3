namespace Melsano.Spa.Engine;

/// <summary>
/// Marks a constructor parameter that takes the site's mail formatter as the engine registers it
/// (the TMailFormatter of AddMelsanoSpa). The container resolves it by its type; the mark only
/// says where it comes from.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
public sealed class EngineMailFormatterProviderAttribute : Attribute
{
}

/// <summary>
/// Marks a constructor parameter that takes the site's blob storage over the engine's storage
/// (the TBlobStorageFolders storage of AddMelsanoSpa). The container resolves it by its type.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
public sealed class EngineBlobStorageProviderAttribute : Attribute
{
}
