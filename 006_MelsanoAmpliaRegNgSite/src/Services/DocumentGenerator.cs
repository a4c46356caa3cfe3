/*
 * Builds the PDF documents for a certificate order with iTextSharp: an agreement preview, a
 * validation agreement with signature blocks, a revocation request letter and a holder dossier. It
 * also stamps a public key hash onto page one of an existing PDF. The single-document methods open
 * an A4 writer on the caller's stream through startDocumentGeneration, add the configurable
 * background image first, then the order header and their own sections, and then close. The
 * dossier instead merges separate PDFs through one PdfCopy: a generated first page, then for each
 * holder file type a generated cover sheet followed by that type's stored files, with PDFs copied
 * as they are and images turned into one-page PDFs. Shared static fonts and small paragraph
 * helpers keep sizes, leading and spacing the same in every document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using iTextSharp.text.pdf;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Pki.Pdf;
using Melsano.Pki.Pades;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;

using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Image = iTextSharp.text.Image;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class DocumentGenerator
    {
        /// <summary>
        /// All body text is 7pt Helvetica in regular, bold and italic. Bold marks filled-in values,
        /// and italic marks notes such as the signature standard printed under each signature line.
        /// </summary>
        private static readonly iTextSharp.text.Font BodyRegularFont = new iTextSharp.text.Font(
            iTextSharp.text.Font.HELVETICA, 7, iTextSharp.text.Font.NORMAL);
        private static readonly iTextSharp.text.Font BodyBoldFont = new iTextSharp.text.Font(
            iTextSharp.text.Font.HELVETICA, 7, iTextSharp.text.Font.BOLD);
        private static readonly iTextSharp.text.Font BodyItalicFont = new iTextSharp.text.Font(
            iTextSharp.text.Font.HELVETICA, 7, iTextSharp.text.Font.ITALIC);
        /// <summary>
        /// The 10pt heading font is used for the centered uppercase section titles between rules.
        /// The 42pt font is used only for the file type name on dossier cover sheets.
        /// </summary>
        private static readonly iTextSharp.text.Font HeadingFont = new iTextSharp.text.Font(
            iTextSharp.text.Font.HELVETICA, 10, iTextSharp.text.Font.BOLD);
        private static readonly iTextSharp.text.Font CoverSheetFont = new iTextSharp.text.Font(
            iTextSharp.text.Font.HELVETICA, 42, iTextSharp.text.Font.BOLD);

        /// <summary>
        /// Points of extra space before each numbered clause heading, shared by the agreement
        /// terms, the order info clauses and the dossier's third clause.
        /// </summary>
        private const int SpaceBeforeClausule = 4;

        /// <summary>
        /// Used only to derive issue key 1 for the preview notices, through order.GetIssueKey1.
        /// </summary>
        private readonly IDataProtectionProvider dataProtectionProvider;
        /// <summary>
        /// Supplies the issue URL for the preview, and the revocation and repository links printed
        /// inside the agreement terms.
        /// </summary>
        private readonly UrlProvider urlProvider;
        private readonly IStringLocalizer<DocumentGenerator> localizer;
        /// <summary>
        /// holderRepository lists the holder's stored files and blobStorage reads their contents;
        /// both are used only by the dossier.
        /// </summary>
        private readonly HolderRepository holderRepository;
        private readonly BlobStorage blobStorage;
        private readonly ILogger<DocumentGenerator> logger;
        private readonly IOptions<GeneralConfig> generalConfig;
        /// <summary>
        /// Loads the "pdf-background" asset that is drawn on the first page of each generated
        /// document.
        /// </summary>
        private readonly ICustomizableAssetLoader customizableAssetLoader;
        /// <summary>
        /// Picks a per-format service by order.Type.Format, which supplies the holder info rows and
        /// the labelled holder identifier.
        /// </summary>
        private readonly CertificateFormatServiceProvider certificateFormatServiceProvider;
        /// <summary>
        /// Used only to label the validation agent's identifier in the validation agreement.
        /// </summary>
        private readonly IFlavourService flavourService;

        /// <summary>
        /// Stores the injected services and does nothing else; no asset is loaded and no stream is
        /// touched until a Generate or Write method runs.
        /// </summary>
        public DocumentGenerator(
            IDataProtectionProvider dataProtectionProvider,
            UrlProvider urlProvider,
            IStringLocalizer<DocumentGenerator> localizer,
            HolderRepository holderRepository,
            BlobStorage blobStorage,
            ILogger<DocumentGenerator> logger,
            IOptions<GeneralConfig> generalConfig,
            ICustomizableAssetLoader customizableAssetLoader,
            CertificateFormatServiceProvider certificateFormatServiceProvider,
            IFlavourService flavourService
        )
        {
            this.dataProtectionProvider = dataProtectionProvider;
            this.urlProvider = urlProvider;
            this.localizer = localizer;
            this.holderRepository = holderRepository;
            this.blobStorage = blobStorage;
            this.logger = logger;
            this.generalConfig = generalConfig;
            this.customizableAssetLoader = customizableAssetLoader;
            this.certificateFormatServiceProvider = certificateFormatServiceProvider;
            this.flavourService = flavourService;
        }

        /// <summary>
        /// Writes the holder's preview: background, header, the notices with issue key 1 and the
        /// issue URL, then the full agreement. It has no signature blocks, unlike
        /// GenerateValidationAgreementAsync. The caller's stream stays open after Close because the
        /// writer's CloseStream is turned off.
        /// </summary>
        public async Task GenerateAgreementPreviewAsync(Order order, Stream stream)
        {
            var doc = await startDocumentGenerationWithBackgroundAsync(stream);
            doc
                .Append(getHeader(order))
                .Then(d => appendSubjectNotices(order, d))
                .Then(d => appendAgreement(order, d))
                .Close();
        }

        public async Task GenerateValidationAgreementAsync(Order order, Stream stream)
        {
            var doc = await startDocumentGenerationWithBackgroundAsync(stream);
            // Uses the same header and agreement as the preview but leaves out the issue key
            // notices, and ends with the two-column signature table for the registration agent and
            // the holder.
            doc
                .Append(getHeader(order))
                .Then(d => appendAgreement(order, d))
                .Append(new iTextSharp.text.IElement[] { getValidationAgreementSignaturePlaceholders(order) })
                .Close();
        }

        /// <summary>
        /// Adds the holder notices section with three lines: issue key 1 in bold, an italic note
        /// about how and when issue key 2 is sent, and this order's issue URL.
        /// </summary>
        private void appendSubjectNotices(Order order, iTextSharp.text.Document doc)
        {
            doc
                .Append(getTitleWithSeparators("Informações ao titular"))
                .Append(new iTextSharp.text.IElement[] {
                    getParagraph()
                        .Append(new iTextSharp.text.Chunk[] { getChunk("Chave de emissão 1: "), getChunk(order.GetIssueKey1(dataProtectionProvider), BodyBoldFont) }),
                    getParagraph()
                        .Append(new iTextSharp.text.Chunk[] { getChunk("Chave de emissão 2: "), getChunk("(será enviada por e-mail e SMS mediante aprovação do pedido)", BodyItalicFont) }),
                    getParagraph()
                        .Append(new iTextSharp.text.Chunk[] { getChunk("Para emitir seu certificado, acesse: "), getChunk(urlProvider.GetIssueUrl(order), BodyBoldFont) })
                })
            ;
        }

        /// <summary>
        /// Adds the agreement title, a caption naming the digest algorithm from
        /// Constants.PublicKeyDigestAlgorithm, an empty box below it, and then the two-column
        /// clause text from getAgreementTerms.
        /// </summary>
        private void appendAgreement(Order order, iTextSharp.text.Document doc)
        {
            doc
                .Append(getTitleWithSeparators("Termo de titularidade e responsabilidade de certificado digital"))
                .Append(new iTextSharp.text.IElement[] {
                    getParagraph($"Hash {Constants.PublicKeyDigestAlgorithm.Name} da chave pública do certificado:"),
                    new iTextSharp.text.pdf.PdfPTable(1) {
                        WidthPercentage = 100f,
                        SpacingBefore = 7f,
                        SpacingAfter = 7f
                    }
                    .Then(t => {
                        // A one-column, full-width table with a single empty cell 22pt high leaves
                        // a bordered box of fixed height with no text in it. The hash text itself
                        // is added later by WritePublicKeyHash, which marks page one of an already
                        // produced PDF.
                        t.DefaultCell.FixedHeight = 22f;
                        t.AddCell("");
                    }),
                    getAgreementTerms(order, doc)
                })
            ;
        }

        /// <summary>
        /// Builds the clause text as a MultiColumnText of height 500, with two columns running from
        /// x=40 to the page width minus 40 and a 24pt gutter. On A4, which is 595pt wide, each
        /// column is (595 − 80 − 24) / 2 = 245.5pt. Clauses 1 and 2 come from appendOrderInfo, so
        /// the hard-coded clauses start at 3. After that, the only order-dependent parts are the RA
        /// revocation and repository links, the validity wording and the CA name. The doc argument
        /// is read only for its page width.
        /// </summary>
        private iTextSharp.text.pdf.MultiColumnText getAgreementTerms(Order order, iTextSharp.text.Document doc)
        {
            return new iTextSharp.text.pdf.MultiColumnText(500)
                .Then(c => c.AddRegularColumns(40, doc.PageSize.Width - 40, 24, 2))
                /* EMENTA */
                .Append(new iTextSharp.text.Paragraph[] {
                    getTermParagraph()
                        .Append(new iTextSharp.text.Chunk[] {
                            getChunk("EMENTA: ", BodyBoldFont),
                            getChunk(@"Conforme art. 10, § 1º, da Medida Provisória nº 2.200-2, de 24 de agosto de 2001, as declarações em forma eletrônica produzidas com a utilização de processo de Certificação Digital disponibilizado pela ICP - Brasil presumem - se verdadeiras em relação aos signatários, na forma do art. 219, da Lei 10.406, de 10 de janeiro de 2002 - Código Civil.")
                        })
                })
                .Then(c => appendOrderInfo(order, c))
                .Append(new iTextSharp.text.IElement[] {
                    /* cláusula 3 */
                    getTermParagraph("3. Dados para constar no Certificado Digital.", BodyBoldFont, spaceBefore: SpaceBeforeClausule),
                    getTermParagraph("3.1 É obrigatório o preenchimento dos seguintes campos do Certificado Digital, com as informações do Titular, constantes nos documentos apresentados:"),
                    getTermParagraph("a) Nome completo, sem abreviações;"),
                    getTermParagraph("b) Data de nascimento;"),
                    getTermParagraph("c) Demais campos definidos como obrigatórios na Política de Certificado-PC."),
                    getTermParagraph("3.2 Cabe ao Titular, de acordo com a Política de Certificado – PC da Autoridade Certificadora - AC, informar os documentos de preenchimento facultativo para a emissão do Certificado Digital. O não preenchimento dos campos facultativos pode impossibilitar a sua utilização em aplicações que os exijam."),
                    getTermParagraph("3.2.1 O Titular declara ter ciência que o Certificado Digital é um documento eletrônico de caráter público e seu uso pressupõe a disponibilização de todos os dados nele contidos."),
                    getTermParagraph("3.2.2 O Titular declara residir no endereço acima mencionado e, conforme decreto nº 83.936 / 79 e da Lei 7.115 / 83, se responsabiliza pelas declarações aqui prestadas, sob as penas da lei, para os fins do disposto no item 3.1.9.1 da Resolução nº 42 / 2006 do Comitê Gestor da ICP - Brasil."),
                    /* cláusula 4 */
                    getTermParagraph("4. Responsabilidades do Titular.", BodyBoldFont, spaceBefore: SpaceBeforeClausule),
                    getTermParagraph("4.1 Apresentar a documentação original comprobatória dos dados constantes em seu Certificado Digital;"),
                    getTermParagraph("4.2 Responsabilizar - se pela criação, troca, utilização e proteção das senhas, chave privada e da mídia que as contém;"),
                    getTermParagraph(
                        "4.3 Garantir a proteção e o sigilo de sua chave privada, mediante o uso de senha segura, conforme art.5° da Instrução Normativa RFB N° 1.077, de 29 de Outubro de 2010;",
                        BodyBoldFont
                    ),
                    getTermParagraph("4.3.1 Em caso de suspeita do comprometimento de sua chave privada, solicite imediatamente a revogação do certificado conforme o item 5.2 deste documento;", BodyBoldFont),
                    getTermParagraph("4.4 Responsabilizar - se por todos os atos praticados com a utilização de sua chave privada, contida no Certificado Digital contratado, especialmente pelos atos praticados perante a Receita Federal do Brasil;"),
                    /* cláusula 5 */
                    getTermParagraph("5. Revogação do Certificado Digital.", BodyBoldFont, spaceBefore: SpaceBeforeClausule),
                    getTermParagraph("5.1. O Titular pode solicitar a revogação do Certificado Digital a qualquer tempo, sendo obrigatória a solicitação imediata quando: "),
                    getTermParagraph("5.1.1 Houver suspeita do comprometimento de sua chave privada, mídia ou senha, especialmente em caso de perda, furto, roubo, acesso indevido;"),
                    getTermParagraph("5.1.2 Houver alteração de qualquer informação constante do Certificado."),
                    getTermParagraph().Append(new iTextSharp.text.Chunk[] {
                        getChunk("5.2. A revogação pode ser feita no endereço eletrônico "),
                        getChunk(urlProvider.GetRevocationLink(order.RegistrationAuthority), BodyBoldFont),
                        getChunk(", mediante fornecimento das chaves de emissão 1 e 2, ou de forma presencial na AR.")
                    }),
                    /* cláusula 6 */
                    getTermParagraph("6. Da Autoridade Certificadora – AC e da Autoridade de Registro – AR.", BodyBoldFont, spaceBefore: SpaceBeforeClausule),
                    getTermParagraph("6.1 A AC e a AR:"),
                    getTermParagraph("6.1.1 Não mantém cópia de segurança da chave privada do titular do Certificado de Assinatura Digital por ela emitido;"),
                    getTermParagraph("6.1.2 Não mantém cópia das senhas de proteção e das senhas das mídias do Certificado Digital por ela emitido;"),
                    getTermParagraph("6.1.3 Reservam-se ao direito de revogar o Certificado, caso o pagamento não se confirme;"),
                    getTermParagraph("6.1.4 Manterão sigilo dos documentos recebidos."),
                    /* cláusula 7 */
                    getTermParagraph("7. Disposição Final.", BodyBoldFont, spaceBefore: SpaceBeforeClausule),
                    getTermParagraph("7.1 À Certificação Digital aplicam-se as disposições normativas da ICP-Brasil estabelecidas pela AC Raiz – Instituto Nacional de Tecnologia da Informação (ITI) e pelo Comitê Gestor da ICP - Brasil, disponíveis eletronicamente no endereço www.iti.gov.br, bem como o Código de Defesa do Consumidor – CDC."),
                    getTermParagraph().Append(new iTextSharp.text.Chunk[] {
                        getChunk("7.2 Este Certificado Digital tem "),
                        getChunk($"validade de {getStringValidity(order.Type)}", BodyBoldFont),
                        getChunk(" a partir da data de emissão.")
                    }),
                    getTermParagraph(spaceBefore: SpaceBeforeClausule).Append(new iTextSharp.text.Chunk[] {
                        getChunk(
                            @"Declaro ter ciência de que a utilização do Certificado Digital obedece, cumulativamente, aos termos da Declaração de Prática de Certificação(DPC) e da Politica de Certificado (PC) da AC acima identificada, disponíveis eletronicamente no endereço "
                        ),
                        getChunk(urlProvider.GetRepositoryLink(order.RegistrationAuthority), BodyBoldFont),
                    }),
                    getTermParagraph().Append(new iTextSharp.text.Chunk[] {
                        getChunk("Declaro, ainda, que todos os dados informados neste termo são verdadeiros e assumo toda e qualquer responsabilidade, no âmbito civil e criminal sobretudo em relação ao art. 299 do Código Penal, acerca da veracidade do mesmo. Desta forma, isento a "),
                        getChunk(order.RegistrationAuthority.CertificationAuthority.Name, BodyBoldFont),
                        getChunk(" de qualquer encargo ou responsabilidade e aceito o disposto no Termo de Titularidade e Responsabilidade, assinado na presença do agente de registro.")
                    })
                })
            ;
        }

        /// <summary>
        /// Writes clauses 1 and 2 into the given column text: the CA and RA contact rows, the
        /// holder's name and birth date, the format-specific info rows, and then the e-mail and
        /// phone. Format info lists in which no entry has a value are dropped before conversion, so
        /// they add no empty paragraph. The name, birth date, e-mail and phone rows are not
        /// filtered by HasValue. The birth date uses the current culture's short date format. Both
        /// the agreement and the dossier first page share this method, so a change here alters
        /// both.
        /// </summary>
        private void appendOrderInfo(Order order, iTextSharp.text.pdf.MultiColumnText multiColumnText)
        {
            multiColumnText
                .Append(new iTextSharp.text.IElement[] { getTermParagraph("1. Identificação da Autoridade Certificadora - AC e da Autoridade de Registro - AR", BodyBoldFont, spaceBefore: SpaceBeforeClausule) })
                .AppendConverting(getInfoParagraph, getAuthorityInfo(order.RegistrationAuthority))
                .Append(new iTextSharp.text.IElement[] { getTermParagraph("2. Identificação do Titular do Certificado Digital.", BodyBoldFont, spaceBefore: SpaceBeforeClausule) })
                .AppendConverting(getInfoParagraph,
                    new NameValue("Nome", order.Holder.Name),
                    new NameValue("Data de nascimento", order.Holder.BirthDate.Date.ToShortDateString())
                )
                .AppendConverting(getInfoListParagraph,
                    certificateFormatServiceProvider
                        .GetService(order.Type.Format)
                        .GetDocumentHolderInfo(order)
                        .Where(infoList => infoList.Any(info => info.HasValue))
                        .ToArray()
                )
                .AppendConverting(getInfoParagraph,
                    new NameValue("E-mail", order.Holder.EmailAddress),
                    new NameValue("Telefone", order.Holder.FormattedPhone)
                )
                ;
        }

        /// <summary>
        /// Lists the CA's name, website, e-mail and phone, then the RA's, and keeps only entries
        /// whose HasValue is true. The repeated "Website", "E-mail" and "Telefone" labels can be
        /// told apart only because they follow "Nome AC" or "Nome AR", so this order matters.
        /// </summary>
        private NameValue[] getAuthorityInfo(RegistrationAuthority ra)
        {
            return new NameValue[] {
                new NameValue("Nome AC", ra.CertificationAuthority.Name),
                new NameValue("Website", ra.CertificationAuthority.SiteLink),
                new NameValue("E-mail", ra.CertificationAuthority.EmailAddress),
                new NameValue("Telefone", ra.CertificationAuthority.FormattedPhone),
                new NameValue("Nome AR", ra.Name),
                new NameValue("Website", ra.SiteLink),
                new NameValue("E-mail", ra.EmailAddress),
                new NameValue("Telefone", ra.FormattedPhone),
            }
                .Where((nv) => nv.HasValue)
                .ToArray();
        }

        private iTextSharp.text.pdf.PdfPTable getValidationAgreementSignaturePlaceholders(Order order)
        {
            return new iTextSharp.text.pdf.PdfPTable(2) {
                WidthPercentage = 100f,
                SpacingBefore = 60f
            }.Append(new [] {
                new iTextSharp.text.pdf.PdfPCell() { Border = 0, PaddingRight = 8f }.Append(new iTextSharp.text.IElement[] {
                    getTermParagraph("Reservado para o Agente de Registro", BodyBoldFont),
                    getLineSeparator(0.6f, spaceBefore: 20),
                    getTermParagraph(order.ValidationAgent.Name, BodyBoldFont),
                    getTermParagraph(flavourService.GetIdentifierWithLabel(order.ValidationAgent.Identifier), BodyBoldFont),
                    getTermParagraph("(Assinatura digital padrão PAdES)", BodyItalicFont)
                }),
                new iTextSharp.text.pdf.PdfPCell() { Border = 0, PaddingLeft = 8f }.Append(new iTextSharp.text.IElement[] {
                    getTermParagraph("Reservado para o Titular do Certificado", BodyBoldFont),
                    getLineSeparator(0.6f, spaceBefore: 20),
                    getTermParagraph(order.Holder.Name, BodyBoldFont),
                    getTermParagraph(certificateFormatServiceProvider.GetService(order.Type.Format).GetHolderIdentifierWithLabel(order), BodyBoldFont),
                    getTermParagraph("(Assinatura digital padrão PKCS#1)", BodyItalicFont)
                })
            });
        }

        /// <summary>
        /// WriteMarks reads streamIn and writes to streamOut the same PDF with the hash added as
        /// one 8pt centered line, on page 1 only. The container rectangle is measured in
        /// centimeters: 4.17 from the top and 2 high, with zero left and right insets so the
        /// centering spans the whole page width. ThrowIfSignedPdf is set to false before marking.
        /// </summary>
        public void WritePublicKeyHash(string publicKeyHash, Stream streamIn, Stream streamOut)
        {
            var marker = new PdfMarker() { ThrowIfSignedPdf = false };
            marker.AddMark(new PdfMark() {
                MeasurementUnits = PadesMeasurementUnits.Centimeters,
                PageOption = PdfMarkPageOptions.SinglePage,
                PageOptionNumber = 1,
                Elements = {
                    new PdfMarkText() {
                        RelativeContainer = new PadesVisualRectangle() {
                            Height = 2, Top = 4.17, Left = 0, Right = 0
                        },
                        Texts = new List<PdfTextSection>() {
                            new PdfTextSection() {
                                Style = PdfTextStyle.Normal,
                                FontSize = 8,
                                Text = publicKeyHash
                            }
                        },
                        Align = PadesHorizontalAlign.Center,
                    }
                }
            });
            marker.WriteMarks(streamIn, streamOut);
        }

        /// <summary>
        /// Spells out the certificate validity in Portuguese from its year, month and day counts.
        /// Each part is added only when its count is positive, and the singular word is used when
        /// the count is exactly 1. For 1 year, 6 months and 0 days the parts are "1 ano" and "6
        /// meses", which gives "1 ano e 6 meses".
        /// </summary>
        private string getStringValidity(CertificateType type)
        {
            var validityDescription = new List<string>();

            if (type.ValidityYears > 0) {
                validityDescription.Add($"{type.ValidityYears} {(type.ValidityYears > 1 ? "anos" : "ano")}");
            }

            if (type.ValidityMonths > 0) {
                validityDescription.Add($"{type.ValidityMonths} {(type.ValidityMonths > 1 ? "meses" : "mês")}");
            }

            if (type.ValidityDays > 0) {
                validityDescription.Add($"{type.ValidityDays} {(type.ValidityDays > 1 ? "dias" : "dia")}");
            }

            // Each gap gets " e ", so 2 years, 1 month and 10 days reads "2 anos e 1 mês e 10
            // dias" rather than a comma list.
            return String.Join(" e ", validityDescription);
        }

        /// <summary>
        /// Opens a single PdfCopy on outStream and concatenates each part into it in order: the
        /// generated first page, then for each file type group a cover sheet followed by that
        /// group's files.
        /// </summary>
        public async Task GenerateDossierAsync(Order order, Stream outStream)
        {
            var doc = new iTextSharp.text.Document();
            var pdfCopy = new iTextSharp.text.pdf.PdfCopy(doc, outStream);
            doc.Open();

            // ----- Dossier first page ----- //

            await concatNewPdfAsync(pdfCopy, async d => await appendDossierFirstPageAsync(d, order));

            // ----- Holder files ----- //

            var holderFiles = await holderRepository.SelectFilesByHolderIdAsync(order.HolderId);
            // Groups the holder's files by type and sorts the groups so that types in
            // order.Type.RequiredDocumentTypes come first (key 0) and the rest follow (key 1).
            // Because OrderBy is stable and GroupBy keeps first-appearance order, groups within
            // each half stay in the order their first file appeared in holderFiles.
            var holderFileGroups = holderFiles
                .GroupBy(h => h.Type)
                .OrderBy(h =>
                    order.Type.RequiredDocumentTypes.Contains(h.Key)
                        ? 0
                        : 1
                );

            // Each group's cover sheet is written before its files. It shows the group's type name
            // together with its file count.
            foreach (var fileGroup in holderFileGroups) {

                // Cover sheet
                concatNewPdf(pdfCopy, d => appendCoverSheet(d, fileGroup.Count(), fileGroup.Key));

                // Holder files
                foreach (var file in fileGroup) {

                    // A failure reading or appending any single file is logged with the file and
                    // order ids and rethrown as an ApiException. The first bad file therefore ends
                    // the whole dossier generation.
                    try {
                        // Branches on MIME type. PDFs are streamed from blob storage straight into
                        // the copy, and images are fetched whole and wrapped into a new one-page
                        // PDF. Any other type throws, and the catch below turns that into the same
                        // ApiException.
                        if (Util.IsPdf(file.MimeType)) {
                            using (var fileReadStream = await blobStorage.OpenReadAsync(
                                BlobStorageFolders.HolderFiles,
                                file.Id
                            )) {
                                pdfCopy.Concat(fileReadStream);
                            }
                        }
                        else if (Util.IsImage(file.MimeType)) {
                            // The image path needs the whole byte array, because Image.GetInstance
                            // is given bytes rather than a stream.
                            byte[] fileBytes = await blobStorage.GetAsync(
                                BlobStorageFolders.HolderFiles,
                                file.Id
                            );
                            concatNewPdf(pdfCopy, d => appendImage(d, fileBytes));
                        }
                        else {
                            throw new NotImplementedException("Unexpected file mime type $" + file.MimeType);
                        }
                    }
                    catch (Exception ex) {
                        logger.LogWarning(
                            EventIds.DossierGenerationFailed,
                            ex,
                            $"Unable to append document {file.Id} while generating dossier of order {order.Id}"
                        );

                        // The user-facing message names the file type in its localized singular
                        // form along with the stored file name. The inner exception keeps the
                        // original failure.
                        var docTypeName = localizer.Singular($"HolderFileTypes.{fileGroup.Key}");
                        throw new ApiException(
                            ErrorCodes.DossierGenerationFailed,
                            localizer["DossierGenerationError", docTypeName, file.FileName],
                            innerException: ex
                        );
                    }

                } // foreach (var file in fileGroup)

            } // foreach (var fileGroup in holderFileGroups)

            // Closing the document finishes the merged PDF. This line is reached only after every
            // group and every file has been appended.
            doc.Close();

        }

        /// <summary>
        /// Renders the dossier's first page: background, order header and the dossier title. It
        /// then writes the same clauses 1 and 2 as the agreement, through appendOrderInfo, in a
        /// single full-width column, followed by clause 3 saying the holder's documents come next.
        /// Unlike the agreement's column text, this MultiColumnText is built without a height
        /// argument.
        /// </summary>
        private async Task appendDossierFirstPageAsync(iTextSharp.text.Document doc, Order order)
        {
            doc
                .Append(new iTextSharp.text.IElement[] { await getBackgroundImageAsync() })
                .Append(getHeader(order))
                .Append(getTitleWithSeparators("Dossiê do titular de certificado"))
                .Append(new iTextSharp.text.IElement[] {
                    new iTextSharp.text.pdf.MultiColumnText()
                        .Then(c => c.AddRegularColumns(40, doc.PageSize.Width - 40, 24, 1))
                        .Then(c => appendOrderInfo(order, c))
                        .Append(new iTextSharp.text.IElement[] {
                            getTermParagraph("3. Documentos do titular", BodyBoldFont, spaceBefore: SpaceBeforeClausule),
                            getTermParagraph("Os documentos utilizados para emissão do certificado seguem nas próximas páginas.")
                        })
                })
            ;
        }

        /// <summary>
        /// Starts a new page with a blank line, then places the localized type name for fileCount
        /// files in the 42pt font. The name sits 200pt lower, centered, with a leading equal to the
        /// font size.
        /// </summary>
        private void appendCoverSheet(iTextSharp.text.Document doc, int fileCount, HolderFileTypes key)
        {
            doc
                .AddNewPage()
                .Append(new iTextSharp.text.IElement[] {
                    getParagraph("\n"),
                    getParagraph(localizer.Plural(fileCount, $"HolderFileTypes.{key}"), CoverSheetFont, spaceBefore: 200)
                        .WithLeading(42)
                        .Center(),
                });
        }

        /// <summary>
        /// Generates one part as its own A4 PDF in a MemoryStream, then rewinds the buffer and
        /// concatenates it into pdfCopy. The Seek to 0 is needed because writing leaves the
        /// position at the end of the buffer. The buffer is still usable after doc.Close only
        /// because the writer from startDocumentGeneration does not close its stream.
        /// </summary>
        private void concatNewPdf(iTextSharp.text.pdf.PdfCopy pdfCopy, Action<iTextSharp.text.Document> genAction)
        {
            using (var buffer = new MemoryStream()) {
                var doc = startDocumentGeneration(buffer);
                genAction(doc);
                doc.Close();

                buffer.Seek(0, SeekOrigin.Begin);

                pdfCopy.Concat(buffer);
            }
        }

        /// <summary>
        /// Async twin of concatNewPdf for generators that await, such as the dossier first page,
        /// which loads the background asset. The action is awaited before the document is closed,
        /// so all content is in the buffer before it is copied.
        /// </summary>
        private async Task concatNewPdfAsync(iTextSharp.text.pdf.PdfCopy pdfCopy, Func<iTextSharp.text.Document, Task> genActionAsync)
        {
            using (var buffer = new MemoryStream()) {
                var doc = startDocumentGeneration(buffer);
                await genActionAsync(doc);
                doc.Close();

                buffer.Seek(0, SeekOrigin.Begin);

                pdfCopy.Concat(buffer);
            }
        }

        /// <summary>
        /// Turns one image into a page exactly the size of the image's Width and Height. The image
        /// is placed at the origin so it fills the page, and the 40pt and 30pt margins have no
        /// effect on it. The size is set before NewPage so it applies to the page the image is
        /// drawn on.
        /// </summary>
        private void appendImage(iTextSharp.text.Document doc, byte[] fileBytes)
        {
            var image = Image.GetInstance(fileBytes);
            image.SetAbsolutePosition(0, 0);
            doc.SetPageSize(new iTextSharp.text.Rectangle(image.Width, image.Height));
            doc.NewPage();
            doc.Add(image);
        }

        /// <summary>
        /// Writes the revocation letter: background, header, the revocation section and a single
        /// signature block for the holder.
        /// </summary>
        public async Task GenerateRevocationRequestLetterAsync(Order order, Stream stream)
        {
            var doc = await startDocumentGenerationWithBackgroundAsync(stream);
            doc
                .Append(getHeader(order))
                .Then(d => appendRevocation(order, d))
                .Close();
        }

        private void appendRevocation(Order order, iTextSharp.text.Document doc)
        {
            doc
                .Append(getTitleWithSeparators("Solicitacao de revogação"))
                .Append(new iTextSharp.text.IElement[] {
                    getParagraph("Lorem Ipsum is simply dummy text of the printing and typesetting industry. Lorem Ipsum has been the industry's standard dummy text ever since the 1500s, when an unknown printer took a galley of type and scrambled it to make a type specimen book."),
                    getRevocationRequestLetterSignaturePlaceholder(order)
                });

        }

        /// <summary>
        /// A half-width table with one borderless cell holding the holder's heading, signature
        /// line, name, labelled identifier and the signature type note.
        /// </summary>
        private iTextSharp.text.pdf.PdfPTable getRevocationRequestLetterSignaturePlaceholder(Order order)
        {
            return new iTextSharp.text.pdf.PdfPTable(1) {
                WidthPercentage = 50f,
                SpacingBefore = 60f
            }.Append(new [] {
                new iTextSharp.text.pdf.PdfPCell() { Border = 0 }.Append(new iTextSharp.text.IElement[] {
                    getTermParagraph("Reservado para o Titular do Certificado", BodyBoldFont),
                    getLineSeparator(0.6f, spaceBefore: 20),
                    getTermParagraph(order.Holder.Name, BodyBoldFont),
                    getTermParagraph(certificateFormatServiceProvider.GetService(order.Type.Format).GetHolderIdentifierWithLabel(order), BodyBoldFont),
                    getTermParagraph("(Assinatura eletrônica simples)", BodyItalicFont)
                }),
            });
        }

        /// <summary>
        /// Opens an A4 document with 40pt left and right margins and 30pt top and bottom margins,
        /// stamps the creation date and binds a PdfWriter to the stream. The returned document is
        /// already open, so callers add content to it directly and must Close it themselves.
        /// </summary>
        private iTextSharp.text.Document startDocumentGeneration(Stream stream)
        {
            var doc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4, 40, 40, 30, 30);
            doc.AddCreationDate();

            var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, stream);
            // With CloseStream off, closing the document leaves the stream open, either for the
            // caller or, in concatNewPdf, for rewinding and reading it back.
            writer.CloseStream = false;
            doc.Open();

            return doc;
        }

        /// <summary>
        /// The background image is the first element added, so it sits on the first page only;
        /// later pages that content flows onto do not get one.
        /// </summary>
        private async Task<iTextSharp.text.Document> startDocumentGenerationWithBackgroundAsync(Stream stream)
        {
            var doc = startDocumentGeneration(stream);
            iTextSharp.text.IElement bgImage = await getBackgroundImageAsync();
            return doc.Append(new iTextSharp.text.IElement[] { bgImage });
        }

        /// <summary>
        /// Base paragraph with a 12pt leading and optional spacing before it. When initialChunkText
        /// is given, it becomes the first chunk, in BodyRegularFont unless another font is passed.
        /// </summary>
        private iTextSharp.text.Paragraph getParagraph(string initialChunkText = null, iTextSharp.text.Font initialChunkFont = null, int spaceBefore = 0)
        {
            var p = new iTextSharp.text.Paragraph() {
                Leading = 12,
                SpacingBefore = spaceBefore
            };
            if (initialChunkText != null) {
                p.Add(getChunk(initialChunkText, initialChunkFont));
            }
            return p;
        }

        /// <summary>
        /// A null font falls back to the 7pt regular body font, so callers name a font only for
        /// bold, italic or heading text.
        /// </summary>
        private iTextSharp.text.Chunk getChunk(string text, iTextSharp.text.Font font = null)
        {
            return new iTextSharp.text.Chunk(text, font ?? BodyRegularFont);
        }

        /// <summary>
        /// The paragraph used inside clauses: the leading is tightened to 8pt to suit the 7pt body
        /// font, and the text is justified.
        /// </summary>
        private iTextSharp.text.Paragraph getTermParagraph(string initialChunkText = null, iTextSharp.text.Font initialChunkFont = null, int spaceBefore = 0)
        {
            return getParagraph(initialChunkText, initialChunkFont, spaceBefore)
                .WithLeading(8)
                .Justify();
        }

        /// <summary>
        /// Renders one entry as "Name: " in the regular font followed by the value in bold. It does
        /// not check HasValue, so callers filter beforehand where that matters.
        /// </summary>
        private iTextSharp.text.Paragraph getInfoParagraph(NameValue info)
        {
            return getTermParagraph()
                .Append(new iTextSharp.text.Chunk[] { getChunk(info.Name + ": "), getChunk(info.Value, BodyBoldFont) });
        }

        /// <summary>
        /// Puts several entries on one line, skipping those without a value and inserting four
        /// spaces before every entry except the first. For example, entries X=1 and Y=2 become "X:
        /// 1    Y: 2". The first-entry test relies on p.Chunks.Count being 0 only until the first
        /// entry is added.
        /// </summary>
        private iTextSharp.text.Paragraph getInfoListParagraph(IEnumerable<NameValue> infoList)
        {
            var p = getTermParagraph();
            foreach (NameValue info in infoList.Where(nv => nv.HasValue)) {
                if (p.Chunks.Count > 0) {
                    p.Add(getChunk("    "));
                }
                p.Add(getChunk(info.Name + ": "));
                p.Add(getChunk(info.Value, BodyBoldFont));
            }
            return p;
        }

        /// <summary>
        /// Builds a section title from three paragraphs: a 1pt rule with 7pt before it, the
        /// uppercased text centered in the heading font, and a second rule with 5pt after it.
        /// </summary>
        private iTextSharp.text.IElement[] getTitleWithSeparators(string text)
        {
            return new iTextSharp.text.Paragraph[] {
                getLineSeparator(1, 7, 0),
                getParagraph(text.ToUpper(), HeadingFont).Center(),
                getLineSeparator(1, 0, 5),
            };
        }

        /// <summary>
        /// A paragraph holding one black line across 100% of the width, left-aligned with zero
        /// offset. The 4pt leading keeps the line close to the text around it.
        /// </summary>
        private iTextSharp.text.Paragraph getLineSeparator(float lineWidth = 1, float spaceBefore = 0, float spaceAfter = 0)
        {
            var p = new iTextSharp.text.Paragraph(
                new iTextSharp.text.Chunk(
                    new iTextSharp.text.pdf.draw.LineSeparator(lineWidth, 100, new iTextSharp.text.BaseColor(0, 0, 0), iTextSharp.text.Element.ALIGN_LEFT, 0)
                )
            ) {
                SpacingBefore = spaceBefore,
                SpacingAfter = spaceAfter
            };
            p.Leading = 4;
            return p;
        }

        /// <summary>
        /// Reads the "pdf-background" asset bytes, ignoring the tuple's second item. The image is
        /// placed at the origin and scaled to the full A4 size, so it covers the whole page
        /// whatever its pixel size.
        /// </summary>
        private async Task<iTextSharp.text.IElement> getBackgroundImageAsync()
        {
            var (bgBytes, _) = await customizableAssetLoader.GetAssetAsync("pdf-background");
            Image img = Image.GetInstance(bgBytes);
            img.SetAbsolutePosition(0, 0);
            img.ScaleAbsolute(iTextSharp.text.PageSize.A4.Width, iTextSharp.text.PageSize.A4.Height);
            return img;
        }

        /// <summary>
        /// Three lines indented 150pt: the formatted order number, the certificate type name, and
        /// the order's update time converted to the configured default time zone before formatting.
        /// </summary>
        private iTextSharp.text.IElement[] getHeader(Order order)
        {
            return new iTextSharp.text.Paragraph[] {
                getParagraph()
                    .IndentLeft(150)
                    .Append(new iTextSharp.text.Chunk[] { getChunk("Protocolo: "), getChunk(order.FormattedNumber, BodyBoldFont) }),
                getParagraph()
                    .IndentLeft(150)
                    .Append(new iTextSharp.text.Chunk[] { getChunk("Tipo Certificado: "), getChunk(order.Type.Name, BodyBoldFont) }),
                getParagraph()
                    .IndentLeft(150)
                    .Append(new iTextSharp.text.Chunk[] { getChunk("Data/Hora: "), getChunk(EngineUtil.ConvertToDefaultTimeZone(order.UpdateDate, generalConfig).ToDateTimeGmtString(), BodyBoldFont) }),
            };
        }
    }
}
