/*
 * Response with a single IsEnrolled flag that answers a bio-enrollment check.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class CheckBioEnrollmentResponse
    {
        public bool IsEnrolled { get; set; }
    }
}
