/*
 * Italian certificate fields; CodiceFiscale is read through getFiscalCode.
 */
namespace Melsano.Pki
{
	public partial class ItalyCertificateFields
	{
		public string CodiceFiscale => getFiscalCode();

		public string IdCarta => getIdCarta();
	}
}
