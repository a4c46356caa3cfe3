using Melsano.PkiExpress.Attributes;

namespace Melsano.PkiExpress.Commands {
	/// <summary>
	/// Options for listing time zones, optionally narrowed by a UTC offset given as text.
	/// </summary>
	internal class ListTimeZonesCommandOptions : CommonOptions {

		/// <summary>
		/// Filtra a exibição pelo UTC especificado
		/// </summary>
		[LongName("utc-offset")]
		[ShortName("utc")]
		public string UtcOffset { get; set; }
	}
}
