/*
 * Turns a raw verification code into its display string.
 */
namespace Melsano.Signer.Site.Services
{
    public interface IVerificationCodeFormatter
    {
        string Format(string code);
    }
}
