/*
 * Creates data protectors from a typed purpose enum instead of free-form purpose strings.
 */
using Microsoft.AspNetCore.DataProtection;

namespace Melsano.AmpliaRegNg.Site
{
    public static class DataProtectionProviderExtensions
    {
        public static IDataProtector CreateProtector(this IDataProtectionProvider dataProtectionProvider, DataProtectionPurposes purpose)
        {
            // IssueKeyProtection maps to a fixed string, and every other value maps to its enum
            // name. Payloads protected under one purpose string cannot be unprotected under
            // another.
            var purposeString = purpose == DataProtectionPurposes.IssueKeyProtection ? "issue-key-protection" : purpose.ToString();
            return dataProtectionProvider.CreateProtector(purposeString);
        }

        public static IDataProtector CreateIssueKeyProtector(this IDataProtectionProvider dataProtectionProvider)
        {
            return dataProtectionProvider.CreateProtector(DataProtectionPurposes.IssueKeyProtection);
        }
    }
}
