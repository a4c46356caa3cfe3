using System.Collections.Generic;

namespace Melsano.Signer.Api.Settings;

/// <summary>
/// EnableMultipleIdentifiersPerUser is the only member here with a true default.
/// DefaultIdentifierType holds an IdentifierTypes value and takes the enum's zero value when unset.
/// IdentifierModes and AllowedIdentifierTypes are null when unset.
/// </summary>
public class IdentifierScopeModel
{
    /// <summary>
    /// Is a list of the identifiers accepted as the identifier type
    /// </summary>
    public List<IdentifierTypes> AllowedIdentifierTypes { get; set; }

    /// <summary>
    /// Index to specify the identifier that will be used when identifierType is null or undefined
    /// </summary>
    public IdentifierTypes DefaultIdentifierType { get; set; }

    /// <summary>
    ///  Dictionary of country and its present modes for identifierType
    /// </summary>
    public Dictionary<IdentifierTypes, CountryIdentifierModes> IdentifierModes { get; set; }

    /// <summary>
    ///  If true, will prevent the grant to change the identifier type
    /// </summary>
    public bool GrantIdentifierTypeIsLogin { get; set; }

    /// <summary>
    ///  If true, will create a new user with the same identifier and email
    /// </summary>
    public bool EnableMultipleIdentifiersPerUser { get; set; } = true;

    /// <summary>
    ///  If true, will prevent the creation of new users without an identifier
    /// </summary>
    public bool RequireAtLeastOneIdentifier { get; set; }
}
