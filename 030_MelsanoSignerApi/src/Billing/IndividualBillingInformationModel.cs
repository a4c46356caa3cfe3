namespace Melsano.Signer.Api.Billing
{
    /// <summary>
    /// Billing information of a person.
    /// </summary>
    public class IndividualBillingInformationModel
    {
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string EmailAddress { get; set; }
        public BillingAddressModel Address { get; set; }
    }
}
