/*
 * Records one property's change as text; the three-argument constructor converts values with
 * ToString and keeps nulls as null.
 */
namespace Melsano.Amplia.Site.Classes;

public class EntityChange
{
	public string PropertyName { get; set; }
	public string OldValue { get; set; }
	public string NewValue { get; set; }

	public EntityChange()
	{
	}

	public EntityChange(string propertyName, object oldValue, object newValue)
	{
		PropertyName = propertyName;
		OldValue = oldValue?.ToString();
		NewValue = newValue?.ToString();
	}
}
