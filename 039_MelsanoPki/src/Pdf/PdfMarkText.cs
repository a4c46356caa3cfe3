using System.Collections.Generic;
using Melsano.Pki.Pades;

namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// Elemento de texto na marca d'água de um PDF.
    /// </summary>
    public class PdfMarkText : PdfMarkElement
    {
        private PadesHorizontalAlign align;
        /// <summary>
        /// Vertical alignment starts at Top; horizontal alignment keeps the enum default.
        /// </summary>
        private PadesVerticalAlign verticalAlign = PadesVerticalAlign.Top;
        private double? lineSpacing;
        private List<PdfTextSection> texts;

        /// <summary>
        /// Instancia um novo elemento de texto.
        /// </summary>
        public PdfMarkText()
        {
            Texts = new List<PdfTextSection>();
        }

        /// <summary>
        /// Propriedade de alinhamento horizontal do texto.
        /// </summary>
        public PadesHorizontalAlign Align
        {
            get { return align; }
            set { align = value; }
        }

        /// <summary>
        /// O alinhamento vertical do texto no seu container.
        /// </summary>
        public PadesVerticalAlign VerticalAlign
        {
            get { return verticalAlign; }
            set { verticalAlign = value; }
        }

        /// <summary>
        /// O espaçamento entre linhas do bloco de texto, na unidade de medida corrente da marca d'água,
        /// NULL fará com que seja utilizado o tamanho automático por fonte.
        /// </summary>
        public double? LineSpacing
        {
            get { return lineSpacing; }
            set { lineSpacing = value; }
        }

        /// <summary>
        /// Secções do texto.
        /// </summary>
        public List<PdfTextSection> Texts
        {
            get { return texts; }
            set { texts = value; }
        }

        /// <summary>
        /// Adiciona uma secção ao texto.
        /// </summary>
        /// <param name="text">A nova secção</param>
        public void AddSection(PdfTextSection text)
        {
            Texts.Add(text);
        }

        /// <summary>
        /// Adiciona mais de uma secção ao texto.
        /// </summary>
        /// <param name="texts">Novas secções</param>
        public void AddSections(IEnumerable<PdfTextSection> texts)
        {
            // Throws if Texts has been set to null or if the argument is null.
            Texts.AddRange(texts);
        }

        /// <summary>
        /// Adiciona mais de uma secção ao texto.
        /// </summary>
        /// <param name="text">Novas secções</param>
        public void AddSections(params PdfTextSection[] text)
        {
            Texts.AddRange(text);
        }
    }
}
