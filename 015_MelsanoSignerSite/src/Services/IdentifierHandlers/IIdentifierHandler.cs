/*
 * Defines what each identifier type supplies: its error codes, display names and time zone, how it
 * validates, formats and normalizes personal and company identifiers, and how it reads both from a
 * PKI certificate. The provider enumerates the registered implementations and chooses among them
 * by Type.
 */
using Melsano.Pki;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Services.IdentifierHandlers
{
    public interface IIdentifierHandler
    {
        IdentifierTypes Type { get; }
        
        ErrorCodes MismatchErrorCode { get; }
        ErrorCodes CompanyMismatchErrorCode { get; }
        ErrorCodes NotExpectedErrorCode { get; }
        ErrorCodes IdentifierAlreadyBeingUsedCode { get; }
        
        string TimeZoneResource { get; }
        string TimeZoneId { get; }

        string Name { get; }
        string Alias { get; }
        string CompanyIdentifierName { get; }

        /// <summary>
        /// The default implementation returns false; it changes only for implementers that declare
        /// their own property, such as PassportHandler.
        /// </summary>
        public bool TrustCertificateWhenIdentifierAbsent => false;

        bool IsValid(string value);

        string FormatDate(DateTimeOffset date, string format = null, bool displayTimeZoneOffset = false);
        string Format(string value, bool allowMasking = false);
        bool IsValidCompanyIdentifier(string value);
        string FormatCompanyIdentifier(string value);
        string NormalizeCompanyIdentifier(string value);

        string NormalizeIdentifier(string value);
        bool CanHandleCertificate(PKCertificate certificate);
        string GetIdentifierFromPkCertificate(PKCertificate certificate);
        (string Code, string Name) GetCompanyInfoFromPkCertificate(PKCertificate certificate);
    }
}
