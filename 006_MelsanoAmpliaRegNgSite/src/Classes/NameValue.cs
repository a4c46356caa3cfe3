/*
 * Name and value pair whose HasValue is false for a null or empty value; a default instance has
 * both set to null.
 */
namespace Melsano.AmpliaRegNg.Site.Classes;

public struct NameValue
{
    public string Name { get; private set; }
    public string Value { get; private set; }
    public bool HasValue => !string.IsNullOrEmpty(Value);

    public NameValue(string name, string value)
    {
        Name = name;
        Value = value;
    }
}
