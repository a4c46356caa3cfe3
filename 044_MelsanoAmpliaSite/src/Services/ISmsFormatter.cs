/*
 * Builds SMS texts for verification codes, issue links, certificate authentication and number
 * ownership; most of them accept an optional app hash string.
 */
namespace Melsano.Amplia.Site.Services {
    public interface ISmsFormatter {
        string FormatVerificationCodeTemplate(string appHashString = null);
        string FormatIssueLink(string secret);
		string FormatManagedCertificateAuthentication(string code, string appHashString = null);
		string FormatNumberOwnershipVerification(string code, string appHashString = null);
	}
}
