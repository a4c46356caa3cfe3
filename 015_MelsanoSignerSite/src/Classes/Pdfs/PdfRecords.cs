namespace Melsano.Signer.Site.Classes.Pdfs
{
    /// <param name="Left">Minimum x, in page points.</param>
    /// <param name="Bottom">Minimum y, in page points.</param>
    /// <param name="Right">Maximum x, in page points.</param>
    /// <param name="Top">Maximum y, in page points.</param>
    public record PdfGlyph(string Text, double Left, double Bottom, double Right, double Top);

    /// <summary>
    /// A 6-value PDF transformation matrix, applied to row vectors: a point
    /// <c>(x, y)</c> becomes <c>(x*A + y*C + E, x*B + y*D + F)</c>.
    /// </summary>
    public readonly record struct PdfMatrix(double A, double B, double C, double D, double E, double F)
    {
        public static readonly PdfMatrix Identity = new PdfMatrix(1, 0, 0, 1, 0, 0);

        public static PdfMatrix Translation(double x, double y) => new PdfMatrix(1, 0, 0, 1, x, y);

        /// <summary>
        /// The matrix for this transform applied before <paramref name="other"/>.
        /// </summary>
        public PdfMatrix Multiply(PdfMatrix other)
        {
            // Example: Translation(5, 0).Multiply(Identity with A = D = 2) gives E = 10, because
            // the point moves by 5 first and is then scaled.
            return new PdfMatrix(
                A * other.A + B * other.C,
                A * other.B + B * other.D,
                C * other.A + D * other.C,
                C * other.B + D * other.D,
                E * other.A + F * other.C + other.E,
                E * other.B + F * other.D + other.F);
        }

        /// <summary>
        /// Example: Translation(3, 4).Transform(1, 1) returns (4, 5).
        /// </summary>
        public (double X, double Y) Transform(double x, double y)
        {
            return (x * A + y * C + E, x * B + y * D + F);
        }
    }
}
