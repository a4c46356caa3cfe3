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
        public BillingAddressModel Address { get; set; }
        public string StreetAddress { get; set; }
        public string AddressNumber { get; set; }
        public string AdditionalAddressInfo { get; set; }
        public string Neighborhood { get; set; }
        public string CityCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string ContactName { get; set; }
        public string Email { get; set; }
    }
}
