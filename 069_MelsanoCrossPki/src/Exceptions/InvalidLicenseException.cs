/*
 * CrossPkiException subtype carrying only a message; only this assembly can construct it.
 */
namespace Melsano.CrossPki.Exceptions
{
    public class InvalidLicenseException : CrossPkiException
    {
        internal InvalidLicenseException(string message) : base(message)
        {
        }
    }

}
