/*
 * Exposes three holder fields of an ICP-Brasil attribute certificate, each read through its
 * getter.
 */
namespace Melsano.Pki
{
	public partial class IcpBrasilAttributeCertificateFields
	{
		public string HolderCommonName => getHolderCommonName();

		public string PersonIdentifier => getPersonIdentifier();

		public string RegistrationNumber => getRegistrationNumber();
	}
}
