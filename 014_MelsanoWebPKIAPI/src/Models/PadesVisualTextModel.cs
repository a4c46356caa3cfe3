/*
 * Holds signature text settings: optional font size, text, an include-signing-time flag, a
 * container and an optional alignment.
 */
using Melsano.Pki.Pades;

namespace Melsano.WebPKI.API.Models {
	public class PadesVisualTextModel {
		public double? FontSize { get; set; }
		public string Text { get; set; }
		public bool IncludeSigningTime { get; set; }
		public PadesVisualRectangle Container { get; set; }
		public PadesTextHorizontalAlign? HorizontalAlign { get; set; }
	}
}
