/*
 * Command-line options for opening a CAdES signature: a validate flag, a content data file, and an
 * extract-content value.
 */
using Melsano.PkiExpress.Attributes;

namespace Melsano.PkiExpress.Commands {

	internal class OpenCadesCommandOptions : CommonOptions {

		[ShortName("v")]
		public bool Validate { get; set; }

		[ShortName("df"), LongName("data-file")]
		public string DataFile { get; set; }

		[ShortName("ec"), LongName("extract-content")]
		public string ExtractContent { get; set; }
	}
}
