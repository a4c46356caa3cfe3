/*
 * Builds a signature-validation report as a PDF and writes it to a stream the caller supplies. The
 * static Create method makes a one-shot instance that holds the stream, audit info and signers
 * around a MigraDoc Document. create() then adds a title and introduction, a certificate summary
 * for each signer and validation details for each signer. It renders the model into a PdfSharp
 * PdfDocument, draws two images on each rendered page, and saves. The chapter counter is shared by
 * the section builders and numbers their headings, so the order in which they are called sets
 * those numbers.
 */
using Melsano.BStamper.Api.Transactions;
using Melsano.Pki;
using Melsano.TelreTo.Site.Resources;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Melsano.TelreTo.Site.Classes.Pdf
{
    /// <summary>
    /// Each instance builds exactly one document, since the constructor is private and only Create
    /// makes an instance and runs create() once.
    /// </summary>
    public class PdfUtil
    {
        /// <summary>
        /// Passed to addValidation to pick the branch for an item, depending on whether it came
        /// from the passed, warning or error list.
        /// </summary>
        private enum ValidationResultType
        {
            Success, Warning, Error
        }

        /// <summary>
        /// The constructor applies these to the Normal and Heading1 styles, so every paragraph and
        /// bullet style derived from them inherits these fonts.
        /// </summary>
        public const string FontFamilyRegular = "Exo 2.0 Medium";
        public const string FontFamilyBold = "Exo 2.0 Extra Bold";

        /// <summary>
        /// Target of the MigraDoc renderer; drawLogos draws on its pages before it is saved to the
        /// stream.
        /// </summary>
        private PdfDocument pdf { get; set; }
        /// <summary>
        /// Document model filled by the add* methods; addToBulletList writes into its LastSection,
        /// so the order in which sections are added decides where bullets land.
        /// </summary>
        private Document document { get; set; }
        private Stream stream { get; set; }
        private SignatureStampInfo auditInfo { get; set; }
        private Color linkColor { get; set; }
        private Color tableBackgroundColor { get; set; }
        private Color headerColor { get; set; }
        private TimeZoneInfo localTimeZone { get; set; }
        private Dictionary<string, int> hashesLineNumbers { get; set; }
        /// <summary>
        /// Number of the next chapter heading, in the form "&gt; N. Title"; each chapter builder
        /// increments it after writing its heading.
        /// </summary>
        private int chapter { get; set; }
        /// <summary>
        /// Enumerated several times (summary loop, details loop and Count()), so it must give the
        /// same items in the same order each time.
        /// </summary>
        private IEnumerable<SignerValidationResults> signers { get; set; }
        private Unit chapterfontSize { get; set; }

        /// <summary>
        /// Styles are configured before any content is added, so every later paragraph picks up the
        /// fonts and bullet styles.
        /// </summary>
        private PdfUtil(Stream stream, SignatureStampInfo auditInfo, Dictionary<string, int> hashesLineNumbers, IEnumerable<SignerValidationResults> signers)
        {
            this.pdf = new PdfDocument();
            this.document = new Document();

            var normal = document.Styles["Normal"];
            normal.ParagraphFormat.Font.Name = FontFamilyRegular;

            var heading1 = document.Styles["Heading1"];
            heading1.ParagraphFormat.Font.Name = FontFamilyBold;

            this.stream = stream;

            //alpha,red,green,blue
            this.linkColor = new Color(255, 5, 99, 193);
            // Shading for the single cell of each table; headerColor colours the chapter and
            // signer headings.
            this.tableBackgroundColor = new Color(255, 230, 230, 230);
            this.headerColor = new Color(255, 233, 78, 36);
            // Used by formatDateTimeLocal to print a local time beside each UTC time;
            // FindSystemTimeZoneById throws if the host does not know this id.
            this.localTimeZone = TimeZoneInfo.FindSystemTimeZoneById("E. South America Standard Time");

            this.auditInfo = auditInfo;
            this.hashesLineNumbers = hashesLineNumbers;
            this.signers = signers;

            this.chapter = 1;
            this.chapterfontSize = Unit.FromPoint(12);

            // Must run before any addToBulletList call, which looks up these styles by name.
            setupBulletListStyles();
        }

        /// <summary>
        /// Creates two styles named after the ListType values, so addToBulletList can select a
        /// style with listType.ToString(). The -0.5cm first-line indent pulls the bullet left of
        /// the text. At level 1 the bullet starts at 1.0cm and the text at the 1.5cm tab stop; at
        /// level 2 they sit at 2.0cm and 2.5cm.
        /// </summary>
        private void setupBulletListStyles()
        {
            var style1 = this.document.AddStyle(ListType.BulletList1.ToString(), "Normal");
            style1.ParagraphFormat.RightIndent = (Unit)12;
            style1.ParagraphFormat.TabStops.ClearAll();
            style1.ParagraphFormat.TabStops.AddTabStop(Unit.FromCentimeter(1.5), TabAlignment.Left);
            style1.ParagraphFormat.LeftIndent = (Unit)"1.5cm";
            style1.ParagraphFormat.FirstLineIndent = (Unit)"-0.5cm";
            // Zero spacing keeps consecutive bullet lines together as one block.
            style1.ParagraphFormat.SpaceBefore = (Unit)0;
            style1.ParagraphFormat.SpaceAfter = (Unit)0;


            var style2 = this.document.AddStyle(ListType.BulletList2.ToString(), "Normal");
            style2.ParagraphFormat.RightIndent = (Unit)12;
            style2.ParagraphFormat.TabStops.ClearAll();
            style2.ParagraphFormat.TabStops.AddTabStop(Unit.FromCentimeter(2.5), TabAlignment.Left);
            style2.ParagraphFormat.LeftIndent = (Unit)"2.5cm";
            style2.ParagraphFormat.FirstLineIndent = (Unit)"-0.5cm";
            style2.ParagraphFormat.SpaceBefore = (Unit)0;
            style2.ParagraphFormat.SpaceAfter = (Unit)0;
        }

        /// <summary>
        /// The report is written to the stream, and Save is called with closeStream false, so the
        /// caller still owns and closes the stream.
        /// </summary>
        public static void Create(Stream stream, SignatureStampInfo auditInfo, IEnumerable<SignerValidationResults> signers, Dictionary<string, int> hashesLineNumbers)
        {
            PdfUtil util = new PdfUtil(stream, auditInfo, hashesLineNumbers, signers);
            util.create();
        }

        /// <summary>
        /// Content must be complete before rendering, and the images are drawn only after
        /// rendering, because the PDF pages do not exist until then.
        /// </summary>
        private void create()
        {
            Section section = this.document.AddSection();
            addHeader(section);
            addIntroduction(section);

            // addSignatureSummary returns an empty paragraph at the top of the last section it
            // opened, and addSignatureDetails writes its chapter heading into that paragraph.
            var paragraph = addSignatureSummary();
            addSignatureDetails(paragraph);

            // The renderer is told to fill this.pdf instead of creating its own document, so
            // drawLogos and Save work on the rendered pages.
            var renderer = new PdfDocumentRenderer(true)
            {
                Document = this.document,
                DocumentRenderer = new DocumentRenderer(this.document),
                PdfDocument = this.pdf
            };
            // PrepareDocument lays out the pages before RenderDocument writes them into the
            // PdfDocument.
            renderer.DocumentRenderer.PrepareDocument();
            renderer.RenderDocument();

            // Drawing after rendering puts the images on top of the rendered page content.
            drawLogos();

            // Save the document...
            pdf.Save(this.stream, false);
        }

        /// <summary>
        /// Margins are in points. The three empty paragraphs above and below the centred 22pt title
        /// act as vertical spacing.
        /// </summary>
        private void addHeader(Section sec)
        {
            sec.PageSetup.TopMargin = (Unit)40;
            sec.PageSetup.LeftMargin = (Unit)50;
            sec.PageSetup.RightMargin = (Unit)50;

            //empty paragraphs to position Header from top
            sec.AddParagraph();
            sec.AddParagraph();
            sec.AddParagraph();

            var paragraph = sec.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Center;
            FormattedText ft = paragraph.AddFormattedText(Resources.PdfSignatureValidation.SignatureValidation);
            ft.Font.Size = Unit.FromPoint(22);

            sec.AddParagraph();
            sec.AddParagraph();
            sec.AddParagraph();
        }

        /// <summary>
        /// Writes chapter heading N, then a justified blurb followed by two empty spacer
        /// paragraphs.
        /// </summary>
        private void addIntroduction(Section sec)
        {
            var paragraph = sec.AddParagraph();

            var ft = paragraph.AddFormattedText($"> {chapter}. {Resources.PdfSignatureValidation.Introduction}");
            ft.Font.Size = this.chapterfontSize;
            ft.Color = this.headerColor;
            this.chapter++;

            sec.AddParagraph();
            paragraph = sec.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Justify;
            ft = paragraph.AddFormattedText(Resources.PdfSignatureValidation.ValidationBlurb);

            paragraph = sec.AddParagraph();
            sec.AddParagraph();

        }

        /// <summary>
        /// Writes a numbered chapter with two justified paragraphs; the second comes from the
        /// HashBlockInfo format string with the FileTxtHashes resource as its {0} argument.
        /// </summary>
        private void addArtifactsBlurb(Section sec)
        {
            sec.AddParagraph();
            var paragraph = sec.AddParagraph();

            var ft = paragraph.AddFormattedText($"> {chapter}. {Resources.PdfSignatureValidation.HashBlockHeader}");
            ft.Font.Size = this.chapterfontSize;
            ft.Color = this.headerColor;
            this.chapter++;

            sec.AddParagraph();
            paragraph = sec.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Justify;
            ft = paragraph.AddFormattedText(Resources.PdfSignatureValidation.HashBlockBlurb);

            sec.AddParagraph();

            paragraph = sec.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Justify;
            ft = paragraph.AddFormattedText(new StringBuilder().AppendFormat(Resources.PdfSignatureValidation.HashBlockInfo, Resources.PdfSignatureValidation.FileTxtHashes).ToString());

            sec.AddParagraph();

        }

        /// <summary>
        /// Adds one justified blurb paragraph between two empty spacer paragraphs.
        /// </summary>
        private void addBlockchainBlurb(Section sec)
        {
            sec.AddParagraph();
            var paragraph = sec.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Justify;
            paragraph.AddFormattedText(Resources.PdfSignatureValidation.BlockchainBlurb);
            sec.AddParagraph();
        }

        /// <summary>
        /// Builds a bordered single-cell table 18cm wide with a shaded background. It holds an
        /// underlined, centred Heading1 title, then three left-aligned paragraphs without text,
        /// each separated by an empty paragraph.
        /// </summary>
        private void addBlockchainTable(Section sec)
        {
            var defaultFontSize = Unit.FromPoint(8);
            var table = sec.AddTable();
            table.Format.Alignment = ParagraphAlignment.Center;
            table.Borders.Left.Width = 0.5;
            table.Borders.Top.Width = 0.5;
            table.Borders.Right.Width = 0.5;
            table.Borders.Bottom.Width = 0.5;
            table.AddColumn("18cm");

            var row = table.AddRow();

            row.Cells[0].Shading.Color = this.tableBackgroundColor;
            row.Format.Alignment = ParagraphAlignment.Center;
            var cellParagraph = row.Cells[0].AddParagraph();
            cellParagraph.Format.Alignment = ParagraphAlignment.Center;
            cellParagraph.AddFormattedText(Resources.PdfSignatureValidation.BlockchainDetails, TextFormat.Underline);
            cellParagraph.Style = "Heading1";
            row.Cells[0].AddParagraph(); //empty paragraph for distance

            cellParagraph = row.Cells[0].AddParagraph();
            cellParagraph.Format.Alignment = ParagraphAlignment.Left;
            row.Cells[0].AddParagraph(); //empty paragraph for distance

            cellParagraph = row.Cells[0].AddParagraph();
            cellParagraph.Format.Alignment = ParagraphAlignment.Left;
            row.Cells[0].AddParagraph(); //empty paragraph for distance

            cellParagraph = row.Cells[0].AddParagraph();
            cellParagraph.Format.Alignment = ParagraphAlignment.Left;
        }

        /// <summary>
        /// Adds two justified paragraphs, the sites text and then the conclusion text with a
        /// trailing space, each preceded by an empty paragraph.
        /// </summary>
        private void addBlockchainFooter(Section sec)
        {
            sec.AddParagraph();
            Paragraph paragraph = sec.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Justify;
            FormattedText ft = paragraph.AddFormattedText(Resources.PdfSignatureValidation.BlockchainSites);
            sec.AddParagraph();

            paragraph = sec.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Justify;
            var ftp = paragraph.AddFormattedText(Resources.PdfSignatureValidation.BlockchainConclusion + " ");
            ft.Style = "Heading1";
        }

        /// <summary>
        /// Opens a new section for the summary chapter, then a block for each signer with the
        /// signer's certificate data as bullets and a one-line validation summary. The chapter
        /// number is incremented only after the loop, so every signer shares it: in chapter 2 the
        /// second signer's title is SignerTitle formatted with (2, 2, name). Returns the empty
        /// paragraph at the top of the last section opened, or the one made before the loop if
        /// there are no signers.
        /// </summary>
        private Paragraph addSignatureSummary()
        {
            Section section = document.AddSection();
            section.AddParagraph();
            section.AddParagraph();
            var paragraph = section.AddParagraph();

            var ft = paragraph.AddFormattedText($"> {chapter}. {Resources.PdfSignatureValidation.SignatureSummary}");
            ft.Font.Size = this.chapterfontSize;
            ft.Color = this.headerColor;

            section.AddParagraph();

            paragraph = section.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Justify;
            ft = paragraph.AddFormattedText(Resources.PdfSignatureValidation.SignatureSummaryBlurb);

            section.AddParagraph();

            // This paragraph becomes the first signer's heading; each iteration ends by opening a
            // new section whose third paragraph is the next heading.
            paragraph = section.AddParagraph();
            int i = 1;
            foreach (var signer in this.signers)
            {
                paragraph.Style = "Heading1";
                ft = paragraph.AddFormattedText(string.Format(Resources.PdfSignatureValidation.SignerTitle, chapter, i, signer.SignerName), TextFormat.Underline);
                ft.Color = this.headerColor;

                paragraph = section.AddParagraph();
                paragraph.AddFormattedText(Resources.PdfSignatureValidation.SignerCertificateDetails);

                section.AddParagraph();

                // ICP-Brasil data is listed first when present. Date of birth must be in
                // yyyy-MM-dd form, or ParseExact throws FormatException; it is printed in the
                // current culture's short date pattern.
                if (signer.Certificate.PkiBrazil != null)
                {
                    addToBulletList(Resources.PdfSignatureValidation.ICPBrasilField, ListType.BulletList1);
                    addToBulletList(Resources.PdfSignatureValidation.ICPName + " " + signer.Certificate.PkiBrazil.Responsavel, ListType.BulletList2);
                    addToBulletList(Resources.PdfSignatureValidation.ICPCPF + " " + Util.FormatCpf(signer.Certificate.PkiBrazil.Cpf), ListType.BulletList2);
                    addToBulletList(Resources.PdfSignatureValidation.ICPDateOfBirth + " " + DateTime.ParseExact(signer.Certificate.PkiBrazil.DateOfBirth, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("d"), ListType.BulletList2);
                    // Company name and CNPJ appear only when they are non-empty.
                    if (!String.IsNullOrEmpty(signer.Certificate.PkiBrazil.CompanyName))
                        addToBulletList(Resources.PdfSignatureValidation.ICPCompanyName + " " + signer.Certificate.PkiBrazil.CompanyName, ListType.BulletList2);
                    if (!String.IsNullOrEmpty(signer.Certificate.PkiBrazil.Cnpj))
                        addToBulletList(Resources.PdfSignatureValidation.ICPCnpj + " " + Util.FormatCnpj(signer.Certificate.PkiBrazil.Cnpj), ListType.BulletList2);
                    addToBulletList(Resources.PdfSignatureValidation.ICPCertificate + " " + signer.Certificate.PkiBrazil.CertificateType.ToString(), ListType.BulletList2);
                }
                // Subject name fields that are null print the Blank resource instead of an empty
                // value.
                if (signer.Certificate != null)
                {
                    addToBulletList(Resources.PdfSignatureValidation.FullName, ListType.BulletList1);
                    addToBulletList("CN = " + (signer.Certificate.SubjectName.CommonName ?? Resources.PdfSignatureValidation.Blank), ListType.BulletList2);
                    addToBulletList("OU = " + (signer.Certificate.SubjectName.OrganizationUnit ?? Resources.PdfSignatureValidation.Blank), ListType.BulletList2);
                    addToBulletList("O = " + (signer.Certificate.SubjectName.Organization ?? Resources.PdfSignatureValidation.Blank), ListType.BulletList2);
                    addToBulletList("C = " + (signer.Certificate.SubjectName.Country ?? Resources.PdfSignatureValidation.Blank), ListType.BulletList2);
                }

                //Certificate Issuer
                if (signer.Certificate.Issuer != null)
                {
                    addToBulletList(Resources.PdfSignatureValidation.IssuerFullName, ListType.BulletList1);
                    addToBulletList("CN = " + (signer.Certificate.Issuer.SubjectName.CommonName ?? Resources.PdfSignatureValidation.Blank), ListType.BulletList2);
                    addToBulletList("OU = " + (signer.Certificate.Issuer.SubjectName.OrganizationUnit ?? Resources.PdfSignatureValidation.Blank), ListType.BulletList2);
                    addToBulletList("O = " + (signer.Certificate.Issuer.SubjectName.Organization ?? Resources.PdfSignatureValidation.Blank), ListType.BulletList2);
                    addToBulletList("C = " + (signer.Certificate.Issuer.SubjectName.Country ?? Resources.PdfSignatureValidation.Blank), ListType.BulletList2);
                }

                // Validity bounds are converted to UTC DateTime values before formatting, as
                // formatDateTimeLocal expects UTC input.
                addToBulletList(Resources.PdfSignatureValidation.SerialNumber + " " + signer.Certificate.SerialNumber, ListType.BulletList1);
                addToBulletList(Resources.PdfSignatureValidation.ValidityPeriod, ListType.BulletList1);
                addToBulletList(Resources.PdfSignatureValidation.From + " " + this.formatDateTimeLocal(signer.Certificate.ValidityStart.UtcDateTime) + " ", ListType.BulletList2);
                addToBulletList(Resources.PdfSignatureValidation.To + " " + this.formatDateTimeLocal(signer.Certificate.ValidityEnd.UtcDateTime) + " ", ListType.BulletList2);

                //empty paragraph for separation
                section.AddParagraph();

                //signature details summary
                paragraph = section.AddParagraph();
                paragraph.AddFormattedText(Resources.PdfSignatureValidation.SignatureDetails);
                section.AddParagraph();
                section.AddParagraph();
                paragraph = section.AddParagraph();
                // Without validation results this paragraph stays empty; the full results appear
                // later in addSignatureDetails.
                if (signer.ValidationResults != null)
                    paragraph.AddText(getValidationSummary(signer.ValidationResults, 0));

                i++;

                // Also runs after the last signer, which provides the paragraph this method
                // returns.
                section = document.AddSection();
                section.AddParagraph();
                section.AddParagraph();
                paragraph = section.AddParagraph();
            }

            this.chapter++;

            return paragraph;
        }

        /// <summary>
        /// Prints the time in the sortable "u" pattern (yyyy-MM-dd HH:mm:ssZ), then the LocalTime
        /// resource with the converted time as {0}. ConvertTimeFromUtc rejects a DateTime whose
        /// Kind is Local, so callers pass UtcDateTime values.
        /// </summary>
        private string formatDateTimeLocal(DateTime dateTime)
        {
            return dateTime.ToString("u") + " " + 
                string.Format(Resources.PdfSignatureValidation.LocalTime, TimeZoneInfo.ConvertTimeFromUtc(dateTime, this.localTimeZone));
        }

        /// <summary>
        /// Appends to document.LastSection rather than to a given section, so callers must have
        /// opened the intended section last. The style name comes from listType and matches a style
        /// made by setupBulletListStyles.
        /// </summary>
        private void addToBulletList(string text, ListType listType = ListType.BulletList1)
        {
            var bullet = new ListInfo();
            bullet.ListType = listType;

            Paragraph paragraph = document.LastSection.AddParagraph(text);
            paragraph.Style = listType.ToString();
            paragraph.Format.ListInfo = bullet;
        }
        /// <summary>
        /// Writes the chapter heading into the paragraph handed over by addSignatureSummary and
        /// works in that paragraph's section. For each signer it adds an underlined heading, a
        /// summary line and a shaded single-cell table with the full validation tree. The chapter
        /// number is incremented once, after all signers.
        /// </summary>
        private void addSignatureDetails(Paragraph paragraph)
        {
            Section section = paragraph.Section as Section;

            var ft = paragraph.AddFormattedText($"> {chapter}. {Resources.PdfSignatureValidation.SignatureValidationDetails}");
            ft.Font.Size = this.chapterfontSize;
            ft.Color = this.headerColor;

            section.AddParagraph();

            paragraph = section.AddParagraph();
            int i = 1;
            foreach (var signer in this.signers)
            {
                paragraph.Style = "Heading1";
                ft = paragraph.AddFormattedText(string.Format(Resources.PdfSignatureValidation.SignerTitle, chapter, i, signer.SignerName), TextFormat.Underline);
                ft.Color = this.headerColor;

                // Created before the table so the summary appears above it, even though its text
                // is added only when the results are rendered.
                var paragraphSummary = section.AddParagraph();
                section.AddParagraph();

                //signature details table
                Table table = section.AddTable();
                table.Format.Alignment = ParagraphAlignment.Center;
                table.Borders.Left.Width = 0.5;
                table.Borders.Top.Width = 0.5;
                table.Borders.Right.Width = 0.5;
                table.Borders.Bottom.Width = 0.5;
                // The table has one 18cm column and one row, so all results go as paragraphs into
                // a single cell.
                table.AddColumn("18cm");

                Row row = table.AddRow();

                row.Cells[0].Shading.Color = this.tableBackgroundColor;
                row.Format.Alignment = ParagraphAlignment.Left;

                if (signer.ValidationResults != null)
                {
                    //get validation results summary to add u after this step
                    paragraphSummary.AddText(getValidationSummary(signer.ValidationResults, 0));

                    //full validation results
                    renderValidaionResults(row, signer.ValidationResults, 0);
                }

                i++;

                // A new section is opened only between signers, so no empty trailing section is
                // left. With 3 signers, i becomes 2 and then 3 after the first two, which opens
                // sections; after the third, i is 4 > 3 and the loop moves on.
                if (this.signers.Count() <= 1 || i > this.signers.Count())
                    continue;

                section = document.AddSection();
                section.AddParagraph();
                section.AddParagraph();
                paragraph = section.AddParagraph();
            }

            this.chapter++;
        }

        /// <summary>
        /// Adds a numbered appendix chapter with a blurb and a shaded table. Each CRL in
        /// auditInfo.Crls adds one paragraph to the current table's cell, and once the counter
        /// reaches maxEntries a new section and table are started and the counter is reset.
        /// </summary>
        private void addSignatureAppendix()
        {
            Section section = this.document.AddSection();
            section.AddParagraph();
            section.AddParagraph();
            var paragraph = section.AddParagraph();

            var ft = paragraph.AddFormattedText($"> {chapter}. {Resources.PdfSignatureValidation.SignatureAppendix}");
            ft.Font.Size = this.chapterfontSize;
            ft.Color = this.headerColor;
            this.chapter++;

            section.AddParagraph();

            paragraph = section.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Justify;
            ft = paragraph.AddFormattedText(Resources.PdfSignatureValidation.AppendixBlurb);

            section.AddParagraph();

            var row = addAppendixTable(section);

            //Rules:
            // - add up to 10 items per row/page
            int maxEntries = 10;
            int entry = 1;

            foreach (var crl in this.auditInfo.Crls)
            {
                if (entry >= maxEntries)
                {
                    row = addNewAppendixPage();
                    entry = 0;
                }


                row.Cells[0].AddParagraph();
                entry++;
            }           

        }

        /// <summary>
        /// Opens a new section, adds three empty paragraphs as top spacing, and returns the only
        /// row of a fresh appendix table.
        /// </summary>
        private Row addNewAppendixPage()
        {
            Section section = document.AddSection();
            section.AddParagraph();
            section.AddParagraph();
            var paragraph = section.AddParagraph();

            return addAppendixTable(section);
        }

        /// <summary>
        /// Builds the same bordered, shaded, single-column table used elsewhere and returns its
        /// only row, so callers append paragraphs into that one cell.
        /// </summary>
        private Row addAppendixTable(Section sec)
        {
            //table that will hold the CRLs
            Table table = sec.AddTable();
            table.Format.Alignment = ParagraphAlignment.Center;
            table.Borders.Left.Width = 0.5;
            table.Borders.Top.Width = 0.5;
            table.Borders.Right.Width = 0.5;
            table.Borders.Bottom.Width = 0.5;
            table.AddColumn("18cm");

            Row row = table.AddRow();
            row.Cells[0].Shading.Color = this.tableBackgroundColor;
            row.Format.Alignment = ParagraphAlignment.Justify;

            return row;
        }

        /// <summary>
        /// Adds an underlined Heading1 title to the row's cell, then the SHA2-256 and SHA3-256
        /// lines and the line number formatted through the HashLineNumber resource.
        /// </summary>
        private void addHashesToTable(Row row, string title, string sha2, string sha3, int lineNumber)
        {
            var paragraph = row.Cells[0].AddParagraph();

            paragraph.AddFormattedText(title, TextFormat.Underline);
            paragraph.Style = "Heading1";
            paragraph = row.Cells[0].AddParagraph();
            paragraph.AddFormattedText("SHA2-256: " + sha2);
            paragraph = row.Cells[0].AddParagraph();
            paragraph.AddFormattedText("SHA3-256: " + sha3);
            paragraph = row.Cells[0].AddParagraph();
            paragraph.AddFormattedText(string.Format(Resources.PdfSignatureValidation.HashLineNumber, lineNumber));

        }
        /// <summary>
        /// Builds a standalone bordered table with a centred, underlined title, a spacer, and then
        /// one paragraph for each of the two hash values.
        /// </summary>
        private void addHashesTable(Section sec, string sha2, string sha3, string title)
        {
            var table = sec.AddTable();
            table.Format.Alignment = ParagraphAlignment.Center;
            table.Borders.Left.Width = 0.5;
            table.Borders.Top.Width = 0.5;
            table.Borders.Right.Width = 0.5;
            table.Borders.Bottom.Width = 0.5;
            table.AddColumn("18cm");

            var row = table.AddRow();

            row.Cells[0].Shading.Color = this.tableBackgroundColor;
            row.Format.Alignment = ParagraphAlignment.Justify;
            var cellParagraph = row.Cells[0].AddParagraph();
            cellParagraph.Format.Alignment = ParagraphAlignment.Center;
            cellParagraph.AddFormattedText(title, TextFormat.Underline);
            cellParagraph.Style = "Heading1";
            row.Cells[0].AddParagraph(); //empty paragraph for distance

            cellParagraph = row.Cells[0].AddParagraph();
            FormattedText fttemp = cellParagraph.AddFormattedText("SHA2-256: " + sha2); //hash
            cellParagraph = row.Cells[0].AddParagraph();
            fttemp = cellParagraph.AddFormattedText("SHA3-256: " + sha3);
        }

        /// <summary>
        /// Writes one 8pt paragraph per item, prefixed with one tab per indentation level: at level
        /// 2 the text is "\t\t- " followed by the message. Detail, if present, is added in
        /// parentheses in the same paragraph. Inner results are rendered next into the same cell at
        /// level + 1, so nested items follow their parent.
        /// </summary>
        private void addValidation(Row row, ValidationItem validationItem, int identationLevel, ValidationResultType validationType)
        {
            var identation = new String('\t', identationLevel);
            Paragraph paragraph = row.Cells[0].AddParagraph();

            FormattedText ft;

            switch(validationType)
            {
                case ValidationResultType.Success:
                    ft = paragraph.AddFormattedText(identation + ("- " + validationItem.Message));
                    ft.Font.Size = 8.0;
                    break;

                case ValidationResultType.Warning:
                    ft = paragraph.AddFormattedText(identation + ("- " + validationItem.Message));
                    ft.Font.Size = 8.0;
                    break;
                case ValidationResultType.Error:
                    ft = paragraph.AddFormattedText(identation + ("- " + validationItem.Message));
                    ft.Font.Size = 8.0;
                    break;
            }

            if (validationItem.Detail != null)
            {
                ft = paragraph.AddFormattedText(" (" + validationItem.Detail + ")");
                ft.Font.Size = 8.0;
            }

            if (validationItem.InnerValidationResults != null)
            {
                renderValidaionResults(row, validationItem.InnerValidationResults, identationLevel + 1);
            }
        }

        /// <summary>
        /// Renders groups in the fixed order passed, warnings, errors, and gives each non-empty
        /// group an indented, underlined 8pt heading. This method and addValidation call each
        /// other, so the depth of the output follows the nesting of InnerValidationResults.
        /// </summary>
        private void renderValidaionResults(Row row, ValidationResults validation, int identationLevel = 0)
        {
            var identation = new String('\t', identationLevel);

            Paragraph paragraph;

            if (validation.PassedChecks.Count > 0)
            {
                paragraph = row.Cells[0].AddParagraph();
                var ft = paragraph.AddFormattedText(identation + Resources.PdfSignatureValidation.ValidationChecks + ": ", TextFormat.Underline);
                paragraph.Style = "Heading1";
                ft.Font.Size = 8.0;

                foreach (ValidationItem item in validation.PassedChecks)
                {
                    addValidation(row, item, identationLevel, ValidationResultType.Success);

                }
            }

            if (validation.Warnings.Count > 0)
            {
                paragraph = row.Cells[0].AddParagraph();
                var ft = paragraph.AddFormattedText(identation + Resources.PdfSignatureValidation.ValidationWarnings + ": ", TextFormat.Underline);
                paragraph.Style = "Heading1";
                ft.Font.Size = 8.0;

                foreach (ValidationItem item in validation.Warnings)
                {
                    addValidation(row, item, identationLevel, ValidationResultType.Warning);
                }
            }

            if (validation.Errors.Count > 0)
            {
                paragraph = row.Cells[0].AddParagraph();
                var ft = paragraph.AddFormattedText(identation + Resources.PdfSignatureValidation.ValidationErrors + ": ", TextFormat.Underline);
                paragraph.Style = "Heading1";
                ft.Font.Size = 8.0;

                foreach (ValidationItem item in validation.Errors)
                {
                    addValidation(row, item, identationLevel, ValidationResultType.Error);
                }
            }
        }

        /// <summary>
        /// Builds a one-line summary from the counts. With zero ChecksPerformed only NoChecks is
        /// added, whatever the lists hold. With 5 checks, 1 error, 0 warnings and 4 passed, it
        /// appends NChecks(5), NErrors(1) and NPassed(4); with no errors or warnings, AllPassed
        /// replaces NPassed.
        /// </summary>
        private String getValidationSummary(ValidationResults validation, int identationLevel)
        {
            StringBuilder builder = new StringBuilder();

            var identation = new String('\t', identationLevel);

            builder.Append(identation + Resources.PdfSignatureValidation.Results + ": ");

            // This branch is based on ChecksPerformed alone, not on the sizes of the three lists.
            if (validation.ChecksPerformed == 0)
            {
                builder.Append(Resources.PdfSignatureValidation.NoChecks);
            }
            else
            {
                builder.AppendFormat(Resources.PdfSignatureValidation.NChecks, validation.ChecksPerformed);

                if (validation.Errors.Count > 0)
                {
                    builder.AppendFormat(Resources.PdfSignatureValidation.NErrors, validation.Errors.Count);
                }
                if (validation.Warnings.Count > 0)
                {
                    builder.AppendFormat(Resources.PdfSignatureValidation.NWarnings, validation.Warnings.Count);
                }
                if (validation.PassedChecks.Count > 0)
                {
                    if (validation.Errors.Count == 0 && validation.Warnings.Count == 0)
                    {
                        builder.Append(Resources.PdfSignatureValidation.AllPassed);
                    }
                    else
                    {
                        builder.AppendFormat(Resources.PdfSignatureValidation.NPassed, validation.PassedChecks.Count);
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// For each rendered page, it draws two images from resources at fixed positions in points,
        /// measured from the top-left corner. One is 80x31 at (50,25) and the other 25x25 at
        /// (525,780).
        /// </summary>
        private void drawLogos()
        {
            foreach (PdfPage page in this.pdf.Pages)
            {
                // get an xgraphics object for drawing
                XGraphics graph = XGraphics.FromPdfPage(page);

                //HEADER LOGO
                XImage img = XImage.FromGdiPlusImage(Resources.General.MelsanoFooter);
                //draws the image
                graph.DrawImage(img, 50, 25, 80, 31);

                //FOOTER LOGO
                img = XImage.FromGdiPlusImage(Resources.General.MelsanoHeader);
                //draws the image
                graph.DrawImage(img, 525, 780, 25, 25);
            }
        }
    }
}
