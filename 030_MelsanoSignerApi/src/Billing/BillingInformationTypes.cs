namespace Melsano.Signer.Api.Billing
{
    /// <summary>
    /// Whether billing information is of a person or a company.
    /// </summary>
    public enum BillingInformationTypes
    {
        Company,
        Individual
    }
}
