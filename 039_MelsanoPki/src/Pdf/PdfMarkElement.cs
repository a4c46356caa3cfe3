using Melsano.Pki.Pades;
using System.Resources;

namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// Elemento da marca d'água de um PDF.
    /// </summary>
    public abstract class PdfMarkElement
    {
        private double opacity;
        private PadesVisualRectangle relativeContainer;
        private PdfMarkRotation rotation;

        /// <summary>
        /// Instancia um novo elemento.
        /// </summary>
        public PdfMarkElement()
        {
            // Opacity is a percentage, so 100 means fully opaque; the setter does not check the
            // range.
            Opacity = 100;
        }

        /// <summary>
        /// A opacidade do elemento, representado como porcentagem.
        /// </summary>
        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        /// <summary>
        /// O retângulo relativo onde o objeto será inserido.
        /// </summary>
        public PadesVisualRectangle RelativeContainer
        {
            get { return relativeContainer; }
            set { relativeContainer = value; }
        }

        /// <summary>
        /// A rotação da página.
        /// </summary>
        public PdfMarkRotation Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }
    }
}
