/*
 * Empty base context passed into order creation, extended per format.
 */
namespace Melsano.AmpliaRegNg.Site.Services.Formats;

public class OrderCreationContext
{
    public OrderCreationContext()
    {
    }
}
