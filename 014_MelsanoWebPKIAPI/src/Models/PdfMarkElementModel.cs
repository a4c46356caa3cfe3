/*
 * Describes one mark element whose ElementType is Text or Image, carrying text sections, an image,
 * a relative container and a rotation.
 */
using Melsano.Pki.Pades;
using System.Collections.Generic;

namespace Melsano.WebPKI.API.Models {
    public class PdfMarkElementModel {
        public PdfMarkElementType ElementType { get; set; }
        public PadesVisualRectangle RelativeContainer { get; set; }
        public int Rotation { get; set; }
        public List<PdfTextSectionModel> TextSections { get; set; }
        public PdfMarkImageModel Image { get; set; }
    }
}
