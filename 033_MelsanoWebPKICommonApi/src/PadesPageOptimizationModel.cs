/*
 * Groups a paper size, custom paper size and page orientation.
 */
using Melsano.Pki.Pades;

namespace Melsano.WebPki.CommonApi {
	public class PadesPageOptimizationModel {
		public PadesPageOptimizationModel() {}

        /// <summary>
        /// Nullable, so it may stay unset.
        /// </summary>
        public PaperSizes? PaperSize { get; set; }

		public PadesSize CustomPaperSize { get; set; }

		public PageOrientations? PageOrientation { get; set; }
	}
}
