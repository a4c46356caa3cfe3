/*
 * Entry of PdfMarkModel.Elements holding an element type, a relative container, rotation, text
 * sections and an image.
 */
using Melsano.Pki.Pades;
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
	public class PdfMarkElementModel {
		public PdfMarkElementModel() {}

		public PdfMarkElementType ElementType { get; set; }

		public PadesVisualRectangle RelativeContainer { get; set; }

		/// <summary>
		/// Integer rotation, zero when unset.
		/// </summary>
		public int Rotation { get; set; }

		public List<PdfTextSectionModel> TextSections { get; set; }

		public PdfMarkImageModel Image { get; set; }
	}
}
