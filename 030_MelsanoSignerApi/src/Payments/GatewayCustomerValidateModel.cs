/*
 * Validation outcome for a gateway customer: an overall IsValid flag, nullable flags for
 * individual billing fields, and a not-created flag.
 */
namespace Melsano.Signer.Api.Payments
{
	public class GatewayCustomerValidateModel
	{
		public bool IsValid { get; set; }
		public bool? InvalidStreet { get; set; }
		public bool? InvalidZipCode { get; set; }
		public bool? InvalidNeighborhood { get; set; }
		public bool? EmptyBillingInformation { get; set; }
		public bool? EmptyCityCode { get; set; }
		public bool GatewayCustomerNotCreated { get; set; }
	}
}
