/*
 * Independent on/off flags, one per standard arbitrator set; any combination, including none, can
 * be set.
 */
namespace Melsano.TelreTo.Api.SecurityContext
{
	public class StandardArbitratorsModel
	{
		public bool PkiBrazil { get; set; }
		public bool PkiBrazilExtended { get; set; }
		public bool GovBR { get; set; }
		public bool PkiItaly { get; set; }
		public bool WindowsServer { get; set; }
		public bool MelsanoTest { get; set; }
	}
}
