using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Record used to carry an identifier value with its type; IsGrantId defaults to false when
/// omitted.
/// </summary>
public record IdentifierDto (  
    /// <summary>
    /// Identification document number
    /// </summary>
    string Value,
    IdentifierTypes Type,
    bool IsGrantId = false
)
{}
