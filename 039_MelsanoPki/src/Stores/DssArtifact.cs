/*
 * Pairs an artifact of type T with a key, the PDF indirect-object number and generation that refer
 * to it, and a stream offset and length.
 */
namespace Melsano.Pki.Stores
{
    class DssArtifact<T>
    {
        public string Key { get; set; }
        public T Artifact { get; set; }
        public int ReferenceNumber { get; set; }
        public int ReferenceGeneration { get; set; }
        public long StreamOffset { get; set; }
        public long Length { get; set; }

        /// <summary>
        /// Both values must match, because in PDF the same object number under another generation
        /// is a different object.
        /// </summary>
        public bool IsSameReference(int generation, int number)
        {
            return this.ReferenceGeneration == generation && this.ReferenceNumber == number;
        }


        public bool IsSameReference(iTextSharp.text.pdf.PrIndirectReference refe)
        {
            return IsSameReference(refe.Generation, refe.Number);
        }
    }
}
