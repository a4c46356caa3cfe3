/*
 * Parses a phone number string, optionally requiring it to be mobile.
 */
namespace Melsano.Amplia.Site.Services
{
	public interface IPhoneNumberHandler
    {
		string ParsePhoneNumber(string s, bool requireMobile = false);
    }
}
