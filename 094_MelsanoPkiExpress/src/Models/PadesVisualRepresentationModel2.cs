using Melsano.WebPki.CommonApi;
namespace Melsano.PkiExpress.Models {

    /// <summary>
    /// Groups the text, background image and position of a visual representation; any of the three
    /// may be left null.
    /// </summary>
    public class PadesVisualRepresentationModel2 {

        public PadesVisualRepresentationModel2() {}

        // Text shown in the signature visual representation.
        public PadesVisualTextModel2 Text { get; set; }

        // Image shown in the background of the signature visual representation.
        public PadesVisualImageModel Image { get; set; }

        // Position of the visual representation
        public PadesVisualPositioningModel Position { get; set; }
    }

}
