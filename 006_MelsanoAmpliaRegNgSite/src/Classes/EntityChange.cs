/*
 * Immutable record of one property's change, holding the property name and its old and new values
 * as strings.
 */
namespace Melsano.AmpliaRegNg.Site.Classes;

public readonly struct EntityChange
{
    public string PropertyName { get; }
    public string OldValue { get; }
    public string NewValue { get; }

    public EntityChange(string propertyName, string oldValue, string newValue)
    {
        PropertyName = propertyName;
        OldValue = oldValue;
        NewValue = newValue;
    }
}
