using Melsano.PkiExpress.Attributes;

namespace Melsano.PkiExpress.Commands {

	/// <summary>
	/// Options for merging CMS signatures; the data file and detached flag are both optional.
	/// </summary>
	internal class MergeCmsOptions : CommonOptions {

		/// <summary>
		/// Pathname of the CMS' content, which you can provide if the original
		/// content of the CMS is not attached.
		/// </summary>
		[ShortName("df"), LongName("data-file")]
		public string DataFile { get; set; }

		/// <summary>
		/// Set this when you wish to merge the result with a correspondent detached CMS.
		/// </summary>
		[ShortName("det")]
		public bool Detached { get; set; }
	}
}
