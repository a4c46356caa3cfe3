/*
 * Request pairing a customer-account action type with a free-text description.
 */
namespace Melsano.AmpliaRegNg.Api.CustomerAccounts
{
    public class CustomerAccountActionRequest
    {
        public CustomerAccountActionTypes Type { get; set; }
        public string Description { get; set; }
    }
}
