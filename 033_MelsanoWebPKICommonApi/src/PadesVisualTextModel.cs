/*
 * Holds text, optional font size, container, alignments and an IncludeSigningTime flag.
 */
using Melsano.Pki.Pades;

namespace Melsano.WebPki.CommonApi {
	public class PadesVisualTextModel {
		public PadesVisualTextModel() {}

		public double? FontSize { get; set; }

		public string Text { get; set; }

		public bool IncludeSigningTime { get; set; }

		public PadesVisualRectangle Container { get; set; }

		/// <summary>
		/// Text-specific enum, while the vertical one is shared with PadesVisualImageModel.
		/// </summary>
		public PadesTextHorizontalAlign? HorizontalAlign { get; set; }

		public PadesVerticalAlign? VerticalAlign { get; set; }
	}
}
