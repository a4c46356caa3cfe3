using System;
using System.Linq;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades {
    /// <summary>
    /// An object in a PDF file
    /// </summary>
    internal class PkiPdfObject {

        /// <summary>
        /// Creates an instance from the iTextSharp PDF object.
        /// </summary>
        /// <param name="pdfObject">the iTextSharp PDF object.</param>
        public PkiPdfObject(PdfObject pdfObject) {
            // All three values are copied once here, and the private setters let nothing outside
            // this class change them afterwards.
            this.Number = pdfObject.ReadNumber.Value;
            this.Generation = pdfObject.ReadGeneration.Value;
            this.Offset = pdfObject.ReadOffset.Value;
        }

        /// <summary>
        /// The object number.
        /// </summary>
        public int Number {
            get;
            private set;
        }

        /// <summary>
        /// The generation number.
        /// </summary>
        public int Generation {
            get;
            private set;
        }

        /// <summary>
        /// The offset from the beginning of the file, in bytes.
        /// </summary>
        public int Offset {
            get;
            private set;
        }

        /// <summary>
        /// Generates a representation of this instance as a String.
        /// </summary>
        /// <returns>the string representation.</returns>
        public override String ToString() {
            // The first two fields follow PDF indirect-reference syntax, so object 12 of
            // generation 0 at byte 3456 prints as "12 0 R (3456)"; the offset is in parentheses to
            // keep it apart from the reference.
            return String.Format("{0} {1} R ({2})", this.Number, this.Generation, this.Offset);
        }

    }

}
