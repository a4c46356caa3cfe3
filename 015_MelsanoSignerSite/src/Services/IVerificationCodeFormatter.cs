/*
 * Turns a code string into a formatted string, synchronously.
 */
namespace Melsano.Signer.Site.Services;

public interface IVerificationCodeFormatter
{
    string Format(string code);
}
