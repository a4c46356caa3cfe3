namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Marks a setting whose configured value is kept encrypted.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class AutoEncryptAttribute : Attribute
{
}
