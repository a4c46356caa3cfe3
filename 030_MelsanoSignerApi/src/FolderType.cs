namespace Melsano.Signer.Api;

/// <summary>
/// Used to list folders and filter loose documents.
/// </summary>
public enum FolderType {
    /// <summary>
    /// Used to define the default documents.
    /// </summary>
    Normal = 1,
    /// <summary>
    /// Used to search loose documents and exclude folders from the results.
    /// </summary>
    WithoutFolder = 2,
}
