/*
 * Scope filter for invoice reports; All is 0, so it is the default.
 */
namespace Melsano.Signer.Api
{
    public enum OrganizationsInvoicesReportTypes
    {
        All = 0,
        Organizations = 1,
        PersonalAccounts = 2
    }
}
