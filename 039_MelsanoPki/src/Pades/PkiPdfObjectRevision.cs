using Melsano.Pki;
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades
{
	/// <summary>
	/// This class extends Object class to provide an object number and, more important, an offset, that is, the byte position in source file where the object can be found.
	/// The offset is useful to determine to which revision of a document an object belongs to and thereby allow validating document revisions.
	/// </summary>
	internal class PkiPdfObjectRevision : PkiPdfObjectReference
	{
		private readonly int _Offset;

		/// <summary>
		/// Number, generation and offset are read with .Value, so the object must have been read
		/// with its read position set; otherwise this throws.
		/// </summary>
		internal PkiPdfObjectRevision(PdfObject obj) : base(obj.ReadNumber.Value, obj.ReadGeneration.Value)
		{
			_Offset = obj.ReadOffset.Value;
		}

        /// <summary>
        /// The revision (byte-offset position)
        /// </summary>
		public int Offset => _Offset;

        /// <summary>
        /// Display revision descriptor
        /// </summary>
		public override string ToString()
		{
			// Gives, for example, "12 0 R (offset: 3456 bytes)".
			return string.Format("{0} {1} R (offset: {2} bytes)", Number, Generation, Offset);
		}
	}
}
