using Melsano.DataAnnotations;

namespace Melsano.Signer.Site.Classes;

/* Field name is not a free text field, it is a fixed field name with two options: ElecTs and ElecSsg */
public enum SignatureFieldNameTypes
{
    /// <summary>
    /// ElectronicTimestamp is 0 and the other member is 1; the trailing comma adds no member.
    /// </summary>
    [Code("ElecTs")]
    ElectronicTimestamp,
    [Code("ElecSsg")]
    ElectronicSelfSignedCertificate,
    // A field name of no known type (the field-name parser lets it through).
    None,
}
