/*
 * Validation checkup result using StartValidationFailures, with the order number, whether it
 * belongs to another registration authority, and that authority's name.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class ValidationCheckupResponse : FailableResponse<StartValidationFailures>
    {
        public string OrderNumber { get; set; }
        public bool BelongsToOtherRegistrationAuthority { get; set; }
        public string RegistrationAuthorityName { get; set; }
    }
}
