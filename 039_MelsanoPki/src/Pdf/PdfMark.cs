using Melsano.Pki.Pades;
using System.Collections.Generic;
using System.Drawing;

namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// Descritor de uma marca d'água em um PDF.
    /// </summary>
    public class PdfMark
    {
        private PdfMarkPageOptions pageOption;
        private int pageOptionNumber;
        private PadesMeasurementUnits measurementUnits;
        private PadesPageOptimization pageOptimization;
        private PadesVisualRectangle container;
        private Color backgroundColor;
        private double borderWidth;
        private Color borderColor;
        private List<PdfMarkElement> elements;

        /// <summary>
        /// Instancia um novo objeto PdfMark.
        /// </summary>
        public PdfMark()
        {
            // Defaults: no elements, centimeters, a transparent background and a black border. The
            // page option, the number, the container and the border width keep the type defaults.
            Elements = new List<PdfMarkElement>();
            MeasurementUnits = PadesMeasurementUnits.Centimeters;
            BackgroundColor = Color.Transparent;
            BorderColor = Color.Black;
        }

        /// <summary>
        /// Escolhe em qual página da assinatura será posicionada a marca d'água.
        /// </summary>
        public PdfMarkPageOptions PageOption
        {
            get { return pageOption; }
            set { pageOption = value; }
        }

        /// <summary>
        /// O número da página para a qual a marca d'água será direcionada.
        /// </summary>
        /// <remarks>Quando a opção de página é SpecificPage, a página para a qual a marca d'água será direcionada é informada nesta propriedade.</remarks>
        public int PageOptionNumber
        {
            // Used only when PageOption is SpecificPage, as the remarks say.
            get { return pageOptionNumber; }
            set { pageOptionNumber = value; }
        }

        /// <summary>
        /// A unidade de medida para interpretar os valores numéricos desse objeto.
        /// </summary>
        public PadesMeasurementUnits MeasurementUnits
        {
            get { return measurementUnits; }
            set { measurementUnits = value; }
        }

        /// <summary>
        /// Indica se as imagens da assinatura visual terão suas cores otimizadas ou tratará truncamentos de cores.
        /// </summary>
        public PadesPageOptimization PageOptimization
        {
            get { return pageOptimization; }
            set { pageOptimization = value; }
        }

        /// <summary>
        /// O retângulo externo onde a marca d'água será inserida.
        /// </summary>
        public PadesVisualRectangle Container
        {
            get { return container; }
            set { container = value; }
        }

        /// <summary>
        /// A cor de fundo da página onde será posicionada a marca d'água.
        /// </summary>
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        /// <summary>
        /// A largura da borda da página, na unidade definida em MeasurementUnits.
        /// </summary>
        public double BorderWidth
        {
            // A width of 0, the default, together with BorderColor, means nothing for the border.
            get { return borderWidth; }
            set { borderWidth = value; }
        }

        /// <summary>
        /// A cor da borda da página.
        /// </summary>
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }

        /// <summary>
        /// Os elementos da marca d'água.
        /// </summary>
        public List<PdfMarkElement> Elements
        {
            // The setter accepts null, which replaces the empty list from the constructor.
            get { return elements; }
            set { elements = value; }
        }
    }
}
