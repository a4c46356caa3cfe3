using System;
using Melsano.Pki.Pades;

namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// Dimensões, somente leitura, de uma página do PDF.
    /// </summary>
    public class PageDimensions : BaseDimensions
    {
        /// <summary>
        /// The tolerance is in the same unit as MeasurementUnits, so its real size depends on the
        /// unit.
        /// </summary>
        private static readonly double THRESHOLD = 0.01;

        private double rotation;

        /// <summary>
        /// Instancia um novo objeto PageDimensions.
        /// </summary>
        public PageDimensions()
        {
        }

        /// <summary>
        /// A rotação, na unidade MeasurementUnits, da página.
        /// </summary>
        public double Rotation
        {
            get { return rotation; }
            internal set { rotation = value; }
        }

        /// <summary>
        /// Verifica igualdade com outra dimensão. Pode ser complicado devido a inacurácia dos valores de dimensões obtidos do PDF.
        /// </summary>
        /// <param name="obj">Outra dimensão</param>
        /// <returns>True se as dimensões são equivalentes.</returns>
        public override bool Equals(object obj)
        {
            // Equality goes through operator ==, which is tolerant: 0.01 on width and height,
            // exact on units and rotation.
            var other = obj as PageDimensions;
            return other != null && other == this;
        }

        private static bool thresholdEquals(double a, double b)
        {
            return Math.Abs(a - b) < THRESHOLD;
        }

        /// <summary>
        /// Hash code do objeto.
        /// </summary>
        /// <returns>O hash code</returns>
        public override int GetHashCode()
        {
            // The hash uses the exact values while Equals uses the tolerance, so two instances
            // that are equal, such as 10.000 and 10.005, can hash differently. Do not rely on them
            // as dictionary keys.
            var hashCode = -60927650;
            hashCode = hashCode + MeasurementUnits.GetHashCode();
            hashCode = hashCode * -1521134295 + Width.GetHashCode();
            hashCode = hashCode * -1521134295 + Height.GetHashCode();
            hashCode = hashCode * -1521134295 + Rotation.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Verifica igualdade de duas instâncias.
        /// </summary>
        /// <param name="a">Dimensão A</param>
        /// <param name="b">Dimensão B</param>
        /// <returns>True se as dimensões forem iguais</returns>
        public static bool operator ==(PageDimensions a, PageDimensions b)
        {
            if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            // Rotation is compared exactly, with no tolerance.
            return a.MeasurementUnits == b.MeasurementUnits
                && a.Rotation == b.Rotation
                && thresholdEquals(a.Width, b.Width)
                && thresholdEquals(a.Height, b.Height);
        }

        /// <summary>
        /// Verifica desigualdade de duas instâncias.
        /// </summary>
        /// <param name="a">Dimensão A</param>
        /// <param name="b">Dimensão B</param>
        /// <returns>True se as dimensões não forem iguais</returns>
        public static bool operator !=(PageDimensions a, PageDimensions b)
        {
            return !(a == b);
        }
    }
}
