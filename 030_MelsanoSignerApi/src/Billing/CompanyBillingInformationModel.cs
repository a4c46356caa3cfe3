/*
 * Holds a company's billing record as plain settable properties with no logic: name, identifier,
 * contact, email, two registrations and a nested postal address.
 */
namespace Melsano.Signer.Api.Billing
{
    /// <summary>
    /// Billing information of a company.
    /// </summary>
    public class CompanyBillingInformationModel
    {
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string ContactName { get; set; }
        public string EmailAddress { get; set; }
        public string StateRegistration { get; set; }
        /// <summary>
        /// Each exemption flag pairs with the registration string above it; the class keeps no rule
        /// between the two, so both can be set at once.
        /// </summary>
        public bool StateRegistrationExempt { get; set; }
        public string MunicipalRegistration { get; set; }
        public bool MunicipalRegistrationExempt { get; set; }
        public BillingAddressModel Address { get; set; }
    }
}
