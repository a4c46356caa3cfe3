using System;

namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// Um campo do formulário do PDF.
    /// </summary>
    public class PdfFormField
    {
        private PdfFormFieldTypes type;
        private string name;
        private string value;

        /// <summary>
        /// Fields are created only inside the library, and their setters are internal.
        /// </summary>
        internal PdfFormField()
        {

        }

        /// <summary>
        /// O tipo do campo.
        /// </summary>
        public PdfFormFieldTypes Type
        {
            get { return type; }
            internal set { type = value; }
        }

        /// <summary>
        /// O nome do campo.
        /// </summary>
        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }

        /// <summary>
        /// O valor do campo.
        /// </summary>
        public string Value
        {
            get { return value; }
            internal set { this.value = value; }
        }
    }
}
