namespace Melsano.Signer.Api.Billing
{
    /// <summary>
    /// Billing information: the identification (of a person or of a company, as Type says) and address, with the contact.
    /// </summary>
    public class BillingInformationModel : BillingIdentificationModel
    {
        public string ContactName { get; set; }
        public string Email { get; set; }
    }
}
