using Melsano.Pki.Pades.Valdeza;
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades {
	class PdfDeveloperExtension {
		internal iTextSharp.text.pdf.PdfDeveloperExtension T8Extension { get; set; }

		/// <summary>
		/// Unknown base versions fall back to PDF 1.7, the same version used by the static
		/// instances below.
		/// </summary>
		public PdfDeveloperExtension(string prefix, PdfBaseVersions baseVersion, int level) {
			PdfName t8BaseVersion;
			switch (baseVersion) {
				case PdfBaseVersions.V12:
					t8BaseVersion = PdfWriter.PdfVersion12;
					break;
				case PdfBaseVersions.V13:
					t8BaseVersion = PdfWriter.PdfVersion13;
					break;
				case PdfBaseVersions.V14:
					t8BaseVersion = PdfWriter.PdfVersion14;
					break;
				case PdfBaseVersions.V15:
					t8BaseVersion = PdfWriter.PdfVersion15;
					break;
				case PdfBaseVersions.V16:
					t8BaseVersion = PdfWriter.PdfVersion16;
					break;
				case PdfBaseVersions.V17:
					t8BaseVersion = PdfWriter.PdfVersion17;
					break;
				default:
					t8BaseVersion = PdfWriter.PdfVersion17;
					break;
			}
			this.T8Extension = new iTextSharp.text.pdf.PdfDeveloperExtension(
				new PdfName(prefix), t8BaseVersion, level);
		}

		/// <remarks>
		/// Used for static initialization. It must be kept in sync with the instance created by
		/// the constructor.
		/// </remarks>
		internal PdfDeveloperExtension() { }

		/// <summary>
		/// Built through the parameterless constructor because the ESIC name is already a PdfName;
		/// it must match what the public constructor would produce.
		/// </summary>
		internal static PdfDeveloperExtension EsicLevel2 = new PdfDeveloperExtension {
			T8Extension = new iTextSharp.text.pdf.PdfDeveloperExtension(
				ZPdfName.ESIC, PdfWriter.PdfVersion17, 2),
		};

		internal static PdfDeveloperExtension PbadLevel1 = new PdfDeveloperExtension {
			T8Extension = new iTextSharp.text.pdf.PdfDeveloperExtension(
				new PdfName("ETSI.ADRB"), PdfWriter.PdfVersion17, 1),
		};
	}
}
