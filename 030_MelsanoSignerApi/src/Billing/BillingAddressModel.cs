namespace Melsano.Signer.Api.Billing
{
    /// <summary>
    /// Postal address of billing information.
    /// </summary>
    public class BillingAddressModel
    {
        public string StreetAddress { get; set; }
        public string AddressNumber { get; set; }
        public string AdditionalAddressInfo { get; set; }
        public string Neighborhood { get; set; }
        public string CityCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Address { get; set; }

        /// <summary>
        /// Empties the address fields (kept: the city code), as the site does when the address came without a city code.
        /// </summary>
        public void ClearAddressInformation()
        {
            Address = StreetAddress = AddressNumber = AdditionalAddressInfo = Neighborhood = City = State = ZipCode = null;
        }
    }
}
