using Melsano.WebPki.CommonApi;
namespace Melsano.PkiExpress.Models {

    /// <summary>
    /// Extends the TELRETO text model with a format string for the signing time.
    /// </summary>
    public class PadesVisualTextModel2 : PadesVisualTextModel {

        public PadesVisualTextModel2() {}

        public string SigningTimeFormat { get; set; }

    }

}
