/*
 * Command-line options for opening a PAdES signature, with a v flag.
 */
using Melsano.PkiExpress.Attributes;

namespace Melsano.PkiExpress.Commands {

	internal class OpenPadesCommandOptions : CommonOptions {

		[ShortName("v")]
		public bool Validate { get; set; }
	}
}
