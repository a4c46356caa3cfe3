using Melsano.Pki.Pades;

namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// Dimensões base de campos do PDF como página e formulário.
    /// Contém valores imutáveis.
    /// </summary>
    public abstract class BaseDimensions
    {
        /// <summary>
        /// The setters are internal, so these values can only be filled in by the library.
        /// </summary>
        private PadesMeasurementUnits measurementUnits;
        private double width;
        private double height;

        /// <summary>
        /// Instancia uma nova instância.
        /// </summary>
        protected BaseDimensions()
        {
        }

        /// <summary>
        /// A unidade de medida da largura e altura.
        /// </summary>
        public PadesMeasurementUnits MeasurementUnits
        {
            get { return measurementUnits; }
            internal set { measurementUnits = value; }
        }

        /// <summary>
        /// A largura, na unidade MeasurementUnits, do retângulo.
        /// </summary>
        public double Width
        {
            get { return width; }
            internal set { width = value; }
        }

        /// <summary>
        /// A altura, na unidade MeasurementUnits, do retângulo.
        /// </summary>
        public double Height
        {
            get { return height; }
            internal set { height = value; }
        }
    }
}
