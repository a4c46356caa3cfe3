/*
 * Adds a translated ShortName to the base name and format for the order-number field.
 */
namespace Melsano.Psc.Api.Configuration
{
    public class OrderNumberFieldModel : FieldModel
    {
        public Translation ShortName { get; set; } 
    }
}
