using Melsano.Pki.Pades;
using System.Resources;

namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// Elemento de imagem na marca d'água de um PDF.
    /// </summary>
    public class PdfMarkImage : PdfMarkElement
    {
        private byte[] imageContent;
        private string imageHashHex;

        /// <summary>
        /// Instancia um novo elemento de imagem.
        /// </summary>
        public PdfMarkImage()
        {

        }

        /// <summary>
        /// Conteúdo da imagem de fundo da página.
        /// </summary>
        /// <remarks>O formato da imagem deverá ser bitmap (.bmp) com o tamanho máximo de 1024px.</remarks>
        public byte[] ImageContent
        {
            get { return imageContent; }
            set { imageContent = value; }
        }

        internal string ImageHashHex
        {
            get
            {
                // The hash is computed once and cached. If ImageContent is replaced later, the old
                // hash stays, and a null image is not cached.
                return imageHashHex
                    ??
                    (imageHashHex = ImageContent == null ? null : PkiUtil.EncodeToHexString(DigestAlgorithm.SHA256.ComputeHash(ImageContent), string.Empty, false));
            }
        }
    }
}
