/*
 * Wraps a PDF annotation dictionary, keeping its object number, generation and offset through the
 * base class. The constructor maps the Subtype name to an annotation type and flags form signature
 * fields, saving their field name.
 */
using Melsano.Pki;
using iTextSharp.text.pdf;
using System;

namespace Melsano.Pki.Pades
{
    /// <summary>
    /// PdfAnnotation dictionary
    /// </summary>
	internal class PkiPdfAnnotation : PkiPdfObjectRevision
	{
		private PdfAnnotationTypes _Type;
		private bool _IsSignature;
		private string _SignatureFieldname;

		internal PkiPdfAnnotation(PdfDictionary annotation) : base(annotation)
		{
			// Type stays None when Subtype is missing or unrecognised, and becomes Unknown if
			// reading it throws.
			SetType(PdfAnnotationTypes.None);

			try
			{
				PdfName pdfName = annotation.GetAsName(PdfName.Subtype);
				var typeName = pdfName != null ? pdfName.ToString().Trim('/') : null;

				PdfAnnotationTypes type;
				// Parsing ignores case, so "link" also matches; "3D" cannot be an enum name and is
				// mapped to A3D separately.
				if (Enum.TryParse(typeName, true, out type))
				{
					SetType(type);
				}
				else if (typeName == "3D")
				{
					SetType(PdfAnnotationTypes.A3D);
				}
			}
			catch
			{
				SetType(PdfAnnotationTypes.Unknown);
			}

			// Signature only when FT is the name Sig.
			SetIsSignature(annotation.Contains(PdfName.Ft) && (annotation.GetAsName(PdfName.Ft)?.Equals(PdfName.Sig) ?? false));
			if (IsSignature)
			{
				// The field name stays null for other annotations or a missing T entry.
				SetSignatureFieldName(annotation.GetAsString(PdfName.T)?.ToString());
			}
		}

        /// <summary>
        /// Gets the annotation type
        /// </summary>
		public PdfAnnotationTypes Type => _Type;

		private void SetType(PdfAnnotationTypes newType)
		{
			_Type = newType;
		}

        /// <summary>
        /// Is the annotation a signature field?
        /// </summary>
		public bool IsSignature => _IsSignature;

		private void SetIsSignature(bool value)
		{
			_IsSignature = value;
		}

		public string SignatureFieldname => _SignatureFieldname;

		private void SetSignatureFieldName(string value)
		{
			_SignatureFieldname = value;
		}
	}
}
