/*
 * Values follow the X.509 GeneralName choice tags, zero through eight.
 */
namespace Melsano.TelreTo.Api
{
	public enum GeneralNameChoices
	{
		OtherName = 0,
		Rfc822Name = 1,
		DnsName = 2,
		X400Address = 3,
		DirectoryName = 4,
		EdiPartyName = 5,
		Uri = 6,
		IPAddress = 7,
		RegisteredId = 8
	}
}
