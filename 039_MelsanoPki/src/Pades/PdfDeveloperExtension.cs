/*
 * Wraps an iTextSharp developer-extension entry, built from a name prefix, a base PDF version and
 * an extension level, and keeps two prebuilt shared instances. The public constructor turns the
 * library's base-version enum into iTextSharp's version name before it creates the wrapped object.
 */
using Melsano.Pki.Pades.Valdeza;
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades {
	class PdfDeveloperExtension {
		internal iTextSharp.text.pdf.PdfDeveloperExtension ITextSharpExtension { get; set; }

		public PdfDeveloperExtension(string prefix, PdfBaseVersions baseVersion, int level) {
			PdfName iTextSharpBaseVersion;
			// Any value outside V12 to V17 falls back to version 1.7, the same as V17.
			switch (baseVersion) {
				case PdfBaseVersions.V12:
					iTextSharpBaseVersion = PdfWriter.PdfVersion12;
					break;
				case PdfBaseVersions.V13:
					iTextSharpBaseVersion = PdfWriter.PdfVersion13;
					break;
				case PdfBaseVersions.V14:
					iTextSharpBaseVersion = PdfWriter.PdfVersion14;
					break;
				case PdfBaseVersions.V15:
					iTextSharpBaseVersion = PdfWriter.PdfVersion15;
					break;
				case PdfBaseVersions.V16:
					iTextSharpBaseVersion = PdfWriter.PdfVersion16;
					break;
				case PdfBaseVersions.V17:
					iTextSharpBaseVersion = PdfWriter.PdfVersion17;
					break;
				default:
					iTextSharpBaseVersion = PdfWriter.PdfVersion17;
					break;
			}
			this.ITextSharpExtension = new iTextSharp.text.pdf.PdfDeveloperExtension(
				new PdfName(prefix), iTextSharpBaseVersion, level);
		}

		/// <remarks>
		/// Used for static initialization. It must be kept in sync with the instance created by
		/// the constructor.
		/// </remarks>
		internal PdfDeveloperExtension() { }

		/// <summary>
		/// Built through the internal parameterless constructor with the wrapped object set
		/// directly, so it carries a fixed name, version 1.7 and level 2.
		/// </summary>
		internal static PdfDeveloperExtension EsicLevel2 = new PdfDeveloperExtension {
			ITextSharpExtension = new iTextSharp.text.pdf.PdfDeveloperExtension(
				ZPdfName.ESIC, PdfWriter.PdfVersion17, 2),
		};

		/// <summary>
		/// Same pattern, with a literal name and level 1.
		/// </summary>
		internal static PdfDeveloperExtension PbadLevel1 = new PdfDeveloperExtension {
			ITextSharpExtension = new iTextSharp.text.pdf.PdfDeveloperExtension(
				new PdfName("ETSI.ADRB"), PdfWriter.PdfVersion17, 1),
		};
	}
}
