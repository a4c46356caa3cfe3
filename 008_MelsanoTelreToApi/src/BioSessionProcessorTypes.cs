using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api {
	/// <summary>
	/// The bio session processor types supported.
	/// </summary>
	public enum BioSessionProcessorTypes {
		/// <summary>
		/// Each member carries a code string; keep codes unique.
		/// </summary>
		[Code("WID")]
		WidgetProcessor = 1,
		[Code("AUX")]
		AuxiliaryProcessor = 2,
	}
}
