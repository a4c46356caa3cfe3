/*
 * Exposes an Ecuadorian certificate's type and one view per issuer's field layout, each property
 * delegating to a getter of this class.
 */
namespace Melsano.Pki
{
	public partial class EcuadorCertificateFields
	{
		/// <summary>
		/// The type is mapped, not simply read.
		/// </summary>
		public CertificateTypes CertificateType => mapCertificateType();

		internal EcuadorCydetorCertificateFields Cydetor => getCydetor();

		internal EcuadorSecurityDataFields SecurityData => getSecurityData();

		internal EcuadorAnfACFields Anfac => getAnfac();

		internal EcuadorAnfHighAssuranceCAFields AnfHighAssurance => getAnfHighAssurance();

		internal EcuadorConsejoJudicaturaCertificateFields ConsejoJudicatura => getConsejoJudicatura();
	}
}
