/*
 * Adds PDF input: a visual representation, marks, a flag to bypass marks on signed PDFs, and the
 * policy.
 */
using Melsano.Pki.Pades;
using System.Collections.Generic;



namespace Melsano.WebPKI.API.Models {
    public class SignPdfRequest : SignRequestBase {
        public PadesVisualRepresentationModel VisualRepresentation { get; set; }
        public List<PdfMarkModel> PdfMarks { get; set; }
        public bool BypassMarksIfSigned { get; set; }
        /// <summary>
        /// An unset value reads as 0, while PadesPolicies starts at 1.
        /// </summary>
        public PadesPolicies Policy { get; set; }
    }
}
