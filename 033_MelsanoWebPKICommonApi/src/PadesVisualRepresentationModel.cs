/*
 * Composes the text, image and positioning models into one visual representation object.
 */
namespace Melsano.WebPki.CommonApi {
	public class PadesVisualRepresentationModel {
		public PadesVisualRepresentationModel() {}

		public PadesVisualTextModel Text { get; set; }

		public PadesVisualImageModel Image { get; set; }

		public PadesVisualPositioningModel Position { get; set; }
	}
}
