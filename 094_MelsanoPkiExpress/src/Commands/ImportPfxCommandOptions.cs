/*
 * Command-line options for importing a PFX, adding an ex flag.
 */
using Melsano.PkiExpress.Attributes;

namespace Melsano.PkiExpress.Commands {

	internal class ImportPfxCommandOptions : CommonOptions {

		[ShortName("ex")]
		public bool Exportable { get; set; }
	}
}
