/*
 * PDF/A conformance levels numbered 1 to 8; Unknown is 0, the default.
 */
namespace Melsano.Pki.Pades {
	public enum PdfAStandards {
		Unknown = 0,
		PdfA_1B = 1,
		PdfA_1A = 2,
		PdfA_2B = 3,
		PdfA_2A = 4,
		PdfA_2U = 5,
		PdfA_3B = 6,
		PdfA_3A = 7,
		PdfA_3U = 8
	}
}
