/*
 * Groups the text, image and position models for a visible signature.
 */
using Melsano.Pki.Pades;

namespace Melsano.WebPKI.API.Models {
	public class PadesVisualRepresentationModel {
		public PadesVisualTextModel Text { get; set; }
		public PadesVisualImageModel Image { get; set; }
		public PadesVisualPositioningModel Position { get; set; }
	}
}
