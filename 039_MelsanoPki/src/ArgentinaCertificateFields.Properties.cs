/*
 * Exposes the CUIT and CUIL values, computed anew on each access.
 */
namespace Melsano.Pki
{
	public partial class ArgentinaCertificateFields
	{
		public string Cuit => getCuit();

		public string Cuil => getCuil();
	}
}
