/*
 * Builds issue-certificate QR code content from a secret, as text or image bytes.
 */
namespace Melsano.Amplia.Site.Services
{
	public interface IQRCodeGenerator
    {
		string GenerateIssueCertificateCodeData(string secret);
		byte[] GenerateIssueCertificateCodeImage(string secret);
	}
}
