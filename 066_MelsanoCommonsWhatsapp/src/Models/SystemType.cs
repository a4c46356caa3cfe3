/*
 * System event kinds, with members kept lowercase and underscored as written.
 */
namespace Melsano.Commons.Whatsapp.Models
{
    public enum SystemType    
    {
        customer_changed_number,
        customer_identity_changed
    }
}
