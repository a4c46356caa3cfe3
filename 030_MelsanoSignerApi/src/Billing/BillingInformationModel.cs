namespace Melsano.Signer.Api.Billing
{
    /// <summary>
    /// Billing information: of a person or of a company, as Type says.
    /// </summary>
    public class BillingInformationModel
    {
        public BillingInformationTypes Type { get; set; }
        public IndividualBillingInformationModel Individual { get; set; }
        public CompanyBillingInformationModel Company { get; set; }
    }
}
