/*
 * Input for registering a card from a token: the token is Required, the description is capped at
 * 200 characters, and it carries a billing address, a billing type and individual or company
 * details.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api.Billing;

namespace Melsano.Signer.Api.Payments
{
	public class CreditcardCreateRequest
	{
		public bool SetAsDefault { get; set; }
		[Required]
		public string CreditcardToken { get; set; }
		[MaxLength(200)]
		public string Description { get; set; }
		public BillingAddressModel BillingAddress { get; set; }
		public BillingInformationTypes Type { get; set; }
		public IndividualBillingInformationModel Individual { get; set; }
		public CompanyBillingInformationModel Company { get; set; }
	}
}
