/*
 * Generates the PDF documents for a certificate order with iTextSharp: the holder agreement
 * (preview, agent-validation and unsigned forms), the audit trail, the holder and agent revocation
 * letters and a CNPJ registry query report, and it stamps a public key hash and device data onto
 * an agreement PDF that already exists. Each public generator opens a document through the base
 * class, adds elements in reading order with chained Append/Then calls, and calls Close so the
 * finished PDF lands in the caller's stream. The agreement body and both revocation letters share
 * AppendOrderInfo, so a change there affects all three. Audit trail data is first collected into
 * AuditTrailSection name/value collections, some of them read asynchronously from blob storage or
 * the Amplia service. Each section is then rendered as a two-column table. Protected virtual
 * members such as labels, offsets and section builders let subclasses change text and layout
 * without rewriting these flows.
 */
using Order = Melsano.AmpliaRegNg.Site.Entities.Order;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using iTextSharp.text.pdf;
using iTextSharp.text;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Saf;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Amplia.Api;
using Melsano.Amplia.Client;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.SerproClient.Api.CnpjEnterpriseV2;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Melsano.Abstractions;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.Spa.Api.Events;
using Melsano.Spa.Engine.Configuration;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentGeneration
{
    /// <summary>
    /// Documentos e textos padrão
    /// </summary>
    public class StandardDocumentGenerator : BaseDocumentGenerator
    {
        /// <summary>
        /// Passed to order.GetIssueKey1 so the first issue key can be printed in the holder
        /// notices.
        /// </summary>
        private readonly IDataProtectionProvider dataProtectionProvider;
        /// <summary>
        /// Supplies the issue, revocation and repository URLs printed in the notices and the
        /// agreement clauses.
        /// </summary>
        private readonly UrlProvider urlProvider;
        /// <summary>
        /// Kept here as well as handed to the base class. It is read for agreement hashes, the PEM
        /// agreement signature and the stored SAF search JSON.
        /// </summary>
        private readonly BlobStorage blobStorage;
        /// <summary>
        /// Holds the time-zone settings that every ToDefaultTimeZone call in this class converts
        /// with, so all printed dates follow one zone.
        /// </summary>
        private readonly IOptions<GeneralConfig> generalConfig;
        /// <summary>
        /// Only its DisableIssueKey1 flag is read, to decide whether the first issue key appears in
        /// the holder notices.
        /// </summary>
        private readonly IOptions<OrderConfig> orderConfig;
        /// <summary>
        /// Resolves the service for order.Type.Format, which supplies the holder info lists and the
        /// labelled holder identifier.
        /// </summary>
        private readonly CertificateFormatServiceProvider certificateFormatServiceProvider;
        /// <summary>
        /// Provides the labelled agent identifier, and its Flavour switches the agent identifier
        /// label and CPF formatting in the audit trail.
        /// </summary>
        private readonly IFlavourService flavourService;
        /// <summary>
        /// Loads the background image bytes for the CNPJ query report.
        /// </summary>
        private readonly IResourceLoader resourceLoader;
        /// <summary>
        /// Gives the agent making the current request, whose name and identifier are printed in the
        /// agent revocation letter.
        /// </summary>
        private readonly RequestContext requestContext;
        /// <summary>
        /// Fetches the issued certificate so the audit trail can show its public key hash and
        /// thumbprints.
        /// </summary>
        private readonly IAmpliaService ampliaService;
        private readonly ModelConverter mc;
        /// <summary>
        /// Supplies the current time printed as the query date in the CNPJ report.
        /// </summary>
        private readonly ITimeProvider timeProvider;
        /// <summary>
        /// Turns the feature codes stored with a SAF search into typed names for the audit trail.
        /// </summary>
        private readonly SafCache safCache;
        private readonly IOptions<AppGeneralConfig> appConfig;

        /// <summary>
        /// Space placed before each numbered clause heading. It is passed as spaceBefore wherever a
        /// new clause starts.
        /// </summary>
        protected override int SpaceBeforeClausule => 4;

        public StandardDocumentGenerator(IDataProtectionProvider dataProtectionProvider,
            UrlProvider urlProvider, IStringLocalizer<BaseDocumentGenerator> localizer,
            HolderRepository holderRepository, BlobStorage blobStorage,
            ILogger<StandardDocumentGenerator> logger, IOptions<GeneralConfig> generalConfig,
            IOptions<OrderConfig> orderConfig, ICustomizableAssetLoader customizableAssetLoader,
            CertificateFormatServiceProvider certificateFormatServiceProvider, IFlavourService flavourService,
            IResourceLoader resourceLoader, HolderFileTypeService holderFileTypeService,
            RequestContext requestContext, IAmpliaService ampliaService, ModelConverter mc, ITimeProvider timeProvider,
            SafCache safCache, IOptions<AppGeneralConfig> appConfig)
            : base(customizableAssetLoader, localizer, holderFileTypeService,
                logger, holderRepository, blobStorage, appConfig)
        {
            this.dataProtectionProvider = dataProtectionProvider;
            this.urlProvider = urlProvider;
            this.blobStorage = blobStorage;
            this.generalConfig = generalConfig;
            this.orderConfig = orderConfig;
            this.certificateFormatServiceProvider = certificateFormatServiceProvider;
            this.flavourService = flavourService;
            this.resourceLoader = resourceLoader;
            this.requestContext = requestContext;
            this.ampliaService = ampliaService;
            this.mc = mc;
            this.timeProvider = timeProvider;
            this.safCache = safCache;
            this.appConfig = appConfig;
        }

        /// <summary>
        /// Used as the agent signature box caption and, lowercased, inside the final declaration of
        /// the agreement.
        /// </summary>
        protected virtual string RegistrationAgentLabel => "Agente de Registro";

        /// <summary>
        /// Left indent applied to all three header paragraphs built in GetHeader.
        /// </summary>
        protected virtual float HeaderIndentLeft => 150;

        /// <summary>
        /// Null leaves the default leading for the second and third header lines. The first header
        /// line is built without this value.
        /// </summary>
        protected virtual int? CustomHeaderLeading => null;

        /// <summary>
        /// Distance in centimetres from the top of page 1 where FillAgreementBlanks places its 2 cm
        /// hash box. The stamped hash only lines up with the blank table while the agreement layout
        /// above it stays the same.
        /// </summary>
        protected virtual double PublicKeyHashTopMargin => 4.17;

        /// <summary>
        /// Printed in place of an agent name or identifier that the audit trail marks as
        /// anonymized.
        /// </summary>
        private const string AnonymizedValue = "Anonimizado";
        
        /// <summary>
        /// Preview for the holder: the header, then the issue keys and issue URL notices, then the
        /// agreement with an empty hash box. It has no signature placeholders.
        /// </summary>
        public override async Task GenerateAgreementPreviewAsync(Order order, Stream stream)
        {
            var doc = (await StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, stream))
                .Then(d => appendSubjectNotices(order, d))
                .Then(d => appendAgreement(order, d));

            // Close finishes the PDF. Without it the stream would hold an incomplete document.
            doc.Close();
        }

        /// <summary>
        /// Agreement for agent validation. No hash is passed, so the hash box stays blank for
        /// FillAgreementBlanks to stamp later. The signature table follows, and a non-null sealCert
        /// turns its left cell into a certification entity box instead of the agent box.
        /// </summary>
        public override async Task GenerateValidationAgreementAsync(Order order, Stream stream, PKCertificate? sealCert = null)
        {
            var doc = (await StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, stream))
                .Then(d => appendAgreement(order, d))
                .Append(getAgreementAgentAndHolderSignaturePlaceHolders(order, sealCert));

            doc.Close();
        }

        /// <summary>
        /// Agreement with the hash and, for HSM keys, the device data written straight into the
        /// boxes. It is followed by the single holder signature box instead of the two-column
        /// table.
        /// </summary>
        public override async Task GenerateValidationAgreementUnsignedAsync(Order order, Stream stream, string? publicKeyHash, 
            CryptoDeviceInfo? cryptoDeviceInfo)
        {
            var doc = (await StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, stream))
                .Then(d => appendAgreement(order, d, publicKeyHash, cryptoDeviceInfo))
                .Append(getAgreementHolderSignaturePlaceHolder(order));

            doc.Close();
        }

        /// <summary>
        /// Adds the "Informações ao titular" block: issue key 1 when the order uses it, the key 2
        /// notice and the issue URL.
        /// </summary>
        private void appendSubjectNotices(Order order, Document doc)
        {
            // Decides both whether key 1 is printed and which suffix Util.GetIssueKey2Suffix puts
            // on the key 2 label, so the two stay consistent.
            var issueKey1Used = order.UsesIssueKey1(orderConfig.Value.DisableIssueKey1);

            // When key 1 is not used, the first Append argument is null and no key table is built.
            doc.Append(GetTitleWithSeparators("Informações ao titular"))
                .Append(
                    // chave de emissão 1, se usada no pedido
                    issueKey1Used ? GetKeyTable("Chave de emissão 1: ", order.GetIssueKey1(dataProtectionProvider)) : null,
                    // chave de emissão 2
                    GetParagraph()
                        .Append(
                            GetChunk("Chave de emissão" + Util.GetIssueKey2Suffix(!issueKey1Used) + ": "),
                            GetChunk("(será enviada por e-mail e SMS mediante aprovação do pedido)", BodyItalicFont)
                        ),
                    // url de emissão
                    GetParagraph()
                        .Append(
                            GetChunk("Para emitir seu certificado, acesse: "),
                            GetChunk(urlProvider.GetIssueUrl(order), BodyBoldFont)
                        )
                );

        }

        /// <summary>
        /// Builds the agreement title, the public key hash box, the optional HSM device box and the
        /// two-column terms. With null arguments both boxes are left blank for later filling.
        /// </summary>
        private void appendAgreement(Order order, Document doc, string? publicKeyHash = null,
            CryptoDeviceInfo? cryptoDeviceInfo = null)
        {
            doc
                .Append(
                    GetTitleWithSeparators("Termo de titularidade e responsabilidade de certificado digital"),
                    // Hash da chave pública
                    GetParagraph($"Hash {Constants.PublicKeyDigestAlgorithm.Name} da chave pública do certificado:"),
                    new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 7, SpacingAfter = 7 }
                        .Then(t =>
                        {
                            // Null and empty hashes are treated alike. Either way the box is an
                            // empty row 22 pt high.
                            if (string.IsNullOrEmpty(publicKeyHash))
                            {
                                // the 22 pts height is to simulate the blank space for writing only
                                t.DefaultCell.FixedHeight = 22f;
                                t.AddCell("");
                            }
                            else
                            {
                                // The filled hash uses the same 22 pt height as the blank row, so
                                // a filled agreement keeps the layout of a blank one.
                                t.AddCell(new PdfPCell(new Phrase(publicKeyHash, AgreementBlanksFont))
                                {
                                    HorizontalAlignment = Element.ALIGN_CENTER,
                                    VerticalAlignment = Element.ALIGN_MIDDLE,
                                    FixedHeight = 22
                                });
                            }
                        })
                )
                .Then(d =>
                {
                    // Se o tipo da chave do certificado é HSM
                    if (order.Type.KeyMediaType == KeyMediaTypes.HardwareCryptographyModule)
                    {
                        // The device heading and box are added only for hardware cryptography
                        // module key media. Other key types skip straight to the terms.
                        d.Append(
                            // Texto
                            GetTermParagraph("Dados do dispositivo criptográfico (fabricante – modelo – número de serie):", 
                                spaceBefore: SpaceBeforeClausule)
                        );

                        // A one-column table gives the same bordered 22 pt box used for the hash.
                        d.Append(
                            // Campo em branco para o agente preencher
                            new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 7, SpacingAfter = 7 }
                                .Then(t =>
                                {
                                    // A value prints manufacturer, model and serial number joined
                                    // by en dashes. This is the same format FillAgreementBlanks
                                    // stamps.
                                    if (cryptoDeviceInfo.HasValue)
                                    {
                                        t.AddCell(new PdfPCell(
                                            new Phrase($"{cryptoDeviceInfo.Value.Manufacturer} – {cryptoDeviceInfo.Value.Model} – {cryptoDeviceInfo.Value.SerialNumber}", AgreementBlanksFont))
                                        {
                                            HorizontalAlignment = Element.ALIGN_CENTER,
                                            VerticalAlignment = Element.ALIGN_MIDDLE,
                                            FixedHeight = 22
                                        });
                                    }
                                    else
                                    {
                                        // the 22 pts height is to simulate the blank space for writing only
                                        t.DefaultCell.FixedHeight = 22f;
                                        t.AddCell("");
                                    }
                                })
                        );
                    }
                })
                .Append(
                    GetAgreementTerms(order, doc)
                );
        }

        /// <summary>
        /// Returns the agreement terms as a MultiColumnText 500 pt high. The EMENTA comes first,
        /// clauses 1 and 2 from AppendOrderInfo, then clauses 3 to 7 and the two closing
        /// declarations. Clause 7.2 prints GetStringValidity, and the declarations print the
        /// revocation and repository URLs, the certification authority name and
        /// RegistrationAgentLabel lowercased.
        /// </summary>
        protected virtual MultiColumnText GetAgreementTerms(Order order, Document doc)
        {
            // The doc argument is used only for its page width, which sets the column bounds.
            return new MultiColumnText(500)
                .Then(c =>
                {
                    // Two columns from x = 40 to page width minus 40 with a 24 pt gutter. On a 595
                    // pt wide page the span is 515 pt, so each column is (515 − 24) / 2 = 245.5
                    // pt.
                    c.AddRegularColumns(40, doc.PageSize.Width - 40, 24, 2);
                })
                .Append(
                    GetTermParagraph()
                        .Append(GetChunk("EMENTA: ", BodyBoldFont),
                            GetChunk(
                                "Conforme art. 10, § 1º, da Medida Provisória nº 2.200-2, de 24 de agosto de 2001, as declarações em forma eletrônica produzidas com a utilização de processo de Certificação Digital disponibilizado pela ICP - Brasil presumem-se verdadeiras em relação aos signatários, na forma do art. 219, da Lei 10.406, de 10 de janeiro de 2002 - Código Civil."))
                )
                .Then(c => AppendOrderInfo(order, c))
                .Append(
                    GetTermParagraph("3. Dados para constar no Certificado Digital.", BodyBoldFont, SpaceBeforeClausule),
                    GetTermParagraph(
                        "3.1 É obrigatório o preenchimento dos seguintes campos do Certificado Digital, com as informações do Titular, constantes nos documentos apresentados:"),
                    GetTermParagraph("a) Nome completo, sem abreviações;"),
                    GetTermParagraph("b) Data de nascimento;"),
                    GetTermParagraph("c) Demais campos definidos como obrigatórios na Política de Certificado-PC."),
                    GetTermParagraph(
                        "3.2 Cabe ao Titular, de acordo com a Política de Certificado – PC da Autoridade Certificadora - AC, informar os documentos de preenchimento facultativo para a emissão do Certificado Digital. O não preenchimento dos campos facultativos pode impossibilitar a sua utilização em aplicações que os exijam."),
                    GetTermParagraph(
                        "3.2.1 O Titular declara ter ciência que o Certificado Digital é um documento eletrônico de caráter público e seu uso pressupõe a disponibilização de todos os dados nele contidos."),
                    GetTermParagraph(
                        "3.2.2 O Titular declara residir no endereço acima mencionado e, conforme decreto nº 83.936 / 79 e da Lei 7.115 / 83, se responsabiliza pelas declarações aqui prestadas, sob as penas da lei, para os fins do disposto no item 3.1.9.1 da Resolução nº 42 / 2006 do Comitê Gestor da ICP - Brasil."),
                    GetTermParagraph("4. Responsabilidades do Titular.", BodyBoldFont, SpaceBeforeClausule),
                    GetTermParagraph(
                        "4.1 Apresentar a documentação original comprobatória dos dados constantes em seu Certificado Digital;"),
                    GetTermParagraph(
                        "4.2 Responsabilizar-se pela criação, troca, utilização e proteção das senhas, chave privada e da mídia que as contém;"),

                    GetTermParagraph(
                        "4.3 Garantir a proteção e o sigilo de sua chave privada, mediante o uso de senha segura, conforme art.5° da Instrução Normativa RFB N° 1.077, de 29 de Outubro de 2010;",
                        BodyBoldFont),
                    GetTermParagraph(
                        "4.3.1 Em caso de suspeita do comprometimento de sua chave privada, solicite imediatamente a revogação do certificado conforme o item 5.2 deste documento;",
                        BodyBoldFont),
                    GetTermParagraph(
                        "4.4 Responsabilizar-se por todos os atos praticados com a utilização de sua chave privada, contida no Certificado Digital contratado, especialmente pelos atos praticados perante a Receita Federal do Brasil;"),
                    GetTermParagraph("5. Revogação do Certificado Digital.", BodyBoldFont, SpaceBeforeClausule),
                    GetTermParagraph(
                        "5.1. O Titular pode solicitar a revogação do Certificado Digital a qualquer tempo, sendo obrigatória a solicitação imediata quando: "),
                    GetTermParagraph(
                        "5.1.1 Houver suspeita do comprometimento de sua chave privada, mídia ou senha, especialmente em caso de perda, furto, roubo, acesso indevido;"),
                    GetTermParagraph("5.1.2 Houver alteração de qualquer informação constante do Certificado."),
                    GetTermParagraph()
                        .Append(GetChunk("5.2. A revogação pode ser feita no endereço eletrônico "),
                            GetChunk(urlProvider.GetRevocationUrl(order.RegistrationAuthority), BodyBoldFont),
                            GetChunk(", mediante fornecimento das chaves de emissão 1 e 2, ou de forma presencial na AR.")),
                    GetTermParagraph(
                        "6. Da Autoridade Certificadora – AC e da Autoridade de Registro – AR.",
                        BodyBoldFont, SpaceBeforeClausule),
                    GetTermParagraph("6.1 A AC e a AR:"),
                    GetTermParagraph("6.1.1 Não mantém cópia de segurança da chave privada do titular do Certificado de Assinatura Digital por ela emitido;"),
                    GetTermParagraph("6.1.2 Não mantém cópia das senhas de proteção e das senhas das mídias do Certificado Digital por ela emitido;"),
                    GetTermParagraph("6.1.3 Reservam-se ao direito de revogar o Certificado, caso o pagamento não se confirme;"),
                    GetTermParagraph("6.1.4 Manterão sigilo dos documentos recebidos."),
                    GetTermParagraph("7. Disposição Final.", BodyBoldFont, SpaceBeforeClausule),
                    GetTermParagraph(
                        "7.1 À Certificação Digital aplicam-se as disposições normativas da ICP-Brasil estabelecidas pela AC Raiz – Instituto Nacional de Tecnologia da Informação (ITI) e pelo Comitê Gestor da ICP - Brasil, disponíveis eletronicamente no endereço www.iti.gov.br, bem como o Código de Defesa do Consumidor – CDC."),
                    GetTermParagraph()
                        .Append(GetChunk("7.2 Este Certificado Digital tem "),
                            GetChunk("validade de " + GetStringValidity(order), BodyBoldFont),
                            GetChunk(" a partir da data de emissão.")),
                    GetTermParagraph(spaceBefore: SpaceBeforeClausule)
                        .Append(GetChunk(
                                "Declaro ter ciência de que a utilização do Certificado Digital obedece, cumulativamente, aos termos da Declaração de Prática de Certificação(DPC) e da Politica de Certificado (PC) da AC acima identificada, disponíveis eletronicamente no endereço "),
                            GetChunk(urlProvider.GetRepositoryUrl(order.RegistrationAuthority, null), BodyBoldFont)),
                    GetTermParagraph()
                        .Append(GetChunk(
                                "Declaro, ainda, que todos os dados informados neste termo são verdadeiros e assumo toda e qualquer responsabilidade, no âmbito civil e criminal sobretudo em relação ao art. 299 do Código Penal, acerca da veracidade do mesmo. Desta forma, isento a "),
                            GetChunk(order.RegistrationAuthority.CertificationAuthority.Name, BodyBoldFont),
                            GetChunk(" de qualquer encargo ou responsabilidade e aceito o disposto no Termo de Titularidade e Responsabilidade, assinado na presença do " + RegistrationAgentLabel.ToLower() + "."))
                );
        }

        /// <summary>
        /// Appends certificate order information to the document.
        /// </summary>
        /// <param name="order">The certificate order.</param>
        /// <param name="multiColumnText">The multi-column text to append the information to.</param>
        protected override void AppendOrderInfo(Order order, MultiColumnText multiColumnText)
        {
            // Writes clause 1 (authority data), clause 2 (holder data) and clause 2.1 (serial
            // number). The agreement terms and both revocation letters call it. Holder info lists
            // with no value at all are dropped before the paragraphs are built, so empty lines are
            // not printed. When the order has no serial number, both serial paragraphs are null
            // and only the 2.1 heading appears.
            multiColumnText
                // ra and ac informations
                .Append(GetTermParagraph("1. Identificação da Autoridade Certificadora - AC e da Autoridade de Registro - AR", BodyBoldFont, SpaceBeforeClausule))
                .AppendConverting(GetAuthorityInfo(order.RegistrationAuthority), GetInfoParagraph)
                // holder informations
                .Append(GetTermParagraph("2. Identificação do Titular do Certificado Digital.", BodyBoldFont, SpaceBeforeClausule))
                .AppendConverting(certificateFormatServiceProvider
                    .GetService(order.Type.Format)
                    .GetDocumentHolderInfo(order)
                    .Where(infoList => infoList.Any(info => info.HasValue)).ToArray(), GetInfoListParagraph)
                // certificate serial number
                .Append(GetTermParagraph("2.1. Número de série do Certificado Digital", BodyBoldFont, SpaceBeforeClausule))
                .Append(
                    order.HasSerialNumber ? GetTermParagraph(order.SerialNumber) : null,
                    order.HasSerialNumber ? GetTermParagraph($"(0x{order.GetSerialNumberDerHexValue()})") : null
                );
        }

        /// <summary>
        /// Returns the certification authority's name, site, e-mail and phone followed by the same
        /// four items for the registration authority. Pairs without a value are removed. The
        /// "Website", "E-mail" and "Telefone" labels repeat, so only their position tells the two
        /// authorities apart.
        /// </summary>
        protected virtual NameValue[] GetAuthorityInfo(RegistrationAuthority ra)
        {
            return new[]
            {
                new NameValue("Nome AC", ra.CertificationAuthority.Name),
                new NameValue("Website", ra.CertificationAuthority.SiteLink),
                new NameValue("E-mail", ra.CertificationAuthority.EmailAddress),
                new NameValue("Telefone", ra.CertificationAuthority.FormattedPhone),
                new NameValue("Nome AR", ra.Name),
                new NameValue("Website", ra.SiteLink),
                new NameValue("E-mail", ra.EmailAddress),
                new NameValue("Telefone", ra.FormattedPhone)
            }.Where(nv => nv.HasValue).ToArray();
        }

        /// <summary>
        /// Lists the seal certificate's common name, plus its organization identifier when that is
        /// not null or empty. Both are bold term paragraphs for the seal signature box.
        /// </summary>
        protected virtual List<Paragraph> GetSealCertificateInfos(PKCertificate sealCert)
        {
            var infos = new List<Paragraph>
            {
                // Common name
                GetTermParagraph(sealCert.SubjectName.CommonName, BodyBoldFont)
            };

            var oidValue =  sealCert.SubjectName.OrganizationIdentifier;
            if (!string.IsNullOrEmpty(oidValue))
            {
                infos.Add(GetTermParagraph(oidValue, BodyBoldFont));
            }

            return infos;
        }

        /// <summary>
        /// Two-column signature table for the validation agreement. The left cell holds either the
        /// seal certificate box or the agent box, and the holder box always goes on the right. The
        /// holder cell prints a fixed "Responsável pelo certificado" label instead of the holder
        /// name when the format equals CertificateFormats value 2. Its caption reads PKCS#1 when
        /// the type requires an agreement signature and simple electronic signature otherwise.
        /// </summary>
        private PdfPTable getAgreementAgentAndHolderSignaturePlaceHolders(Order order, PKCertificate? sealCert = null)
        {
            return new PdfPTable(2) { WidthPercentage = 100, SpacingBefore = 60 }.Then(c =>
            {
                // With a seal certificate the agent box is replaced entirely, so the agent's name
                // and identifier do not appear in that version.
                if (sealCert != null)
                {
                    // PdfPCell for AC containing its certificate information
                    var acCell = new PdfPCell() { Border = Rectangle.NO_BORDER, PaddingLeft = 8f }
                        .Append(
                            GetTermParagraph("Reservado à Entidade Certificadora", BodyBoldFont),
                            GetLineSeparator(0.6f, 20f)
                        );

                    // append ac certificate informations
                    GetSealCertificateInfos(sealCert).ForEach(a => acCell.Append(a));
                    // The PAdES caption is added after the certificate lines so it sits below them
                    // in the box.
                    acCell.Append(GetTermParagraph("(Assinatura digital padrão PAdES)", BodyItalicFont));

                    // Exactly one cell is appended in each branch, and the holder cell then
                    // completes the two-column row.
                    c.Append(acCell);
                }
                else
                {
                    // The agent identifier gets its label from flavourService, so its wording
                    // depends on the configured flavour.
                    c.Append(
                        // PdfPCell for agent
                        new PdfPCell { Border = Rectangle.NO_BORDER, PaddingRight = 8f }
                            .Append(
                                GetTermParagraph($"Reservado para o {RegistrationAgentLabel}", BodyBoldFont),
                                GetLineSeparator(0.6f, 20f),
                                GetTermParagraph(order.ValidationAgent.Name, BodyBoldFont),
                                GetTermParagraph(flavourService.GetIdentifierWithLabel(order.ValidationAgent.Identifier), BodyBoldFont),
                                GetTermParagraph("(Assinatura digital padrão PAdES)", BodyItalicFont)
                            )
                    );
                }

                // PdfPCell for holder
                c.Append(
                    new PdfPCell
                    {
                        Border = Rectangle.NO_BORDER,
                        PaddingLeft = 8f
                    }
                    .Append(
                        GetTermParagraph("Reservado para o Titular do Certificado", BodyBoldFont),
                        GetLineSeparator(0.6f, 20f),
                        GetTermParagraph(order.Type.Format == (CertificateFormats)2 ? "Responsável pelo certificado" : order.Holder.Name, BodyBoldFont),
                        GetTermParagraph(certificateFormatServiceProvider
                            .GetService(order.Type.Format)
                            .GetHolderIdentifierWithLabel(order), BodyBoldFont),
                        GetTermParagraph(order.Type.RequiresAgreementSignature
                            ? "(Assinatura digital padrão PKCS#1)"
                            : "(Assinatura eletrônica simples)", BodyItalicFont)
                    )
                );
            });
        }

        /// <summary>
        /// Holder-only signature box at half the page width, used by the unsigned agreement. Its
        /// content is the same as the holder cell of the two-column table.
        /// </summary>
        private PdfPTable getAgreementHolderSignaturePlaceHolder(Order order)
        {
            return new PdfPTable(1) { WidthPercentage = 50, SpacingBefore = 60 }
                .Append(
                    // PdfPCell for holder
                    new PdfPCell
                    {
                        Border = Rectangle.NO_BORDER,
                        PaddingLeft = 8f
                    }
                    .Append(
                        GetTermParagraph("Reservado para o Titular do Certificado", BodyBoldFont),
                        GetLineSeparator(0.6f, 20f),
                        GetTermParagraph(order.Type.Format == (CertificateFormats)2 ? "Responsável pelo certificado" : order.Holder.Name, BodyBoldFont),
                        GetTermParagraph(certificateFormatServiceProvider
                            .GetService(order.Type.Format)
                            .GetHolderIdentifierWithLabel(order), BodyBoldFont),
                        GetTermParagraph(order.Type.RequiresAgreementSignature
                            ? "(Assinatura digital padrão PKCS#1)"
                            : "(Assinatura eletrônica simples)", BodyItalicFont)
                    )
                );
        }

        /// <summary>
        /// Stamps the public key hash and, when given, the device data onto page 1 of an existing
        /// agreement PDF read from streamIn. The result goes to streamOut. The positions are fixed
        /// centimetre offsets that line up with the blank boxes appendAgreement leaves.
        /// </summary>
        public override void FillAgreementBlanks(string publicKeyHash, CryptoDeviceInfo? cryptoDeviceInfo,
            Stream streamIn, Stream streamOut)
        {
            // Configured not to throw when the input PDF is already signed, so the marks are still
            // written in that case.
            var pdfMarker = new PdfMarker { ThrowIfSignedPdf = false };

            // public key hash
            pdfMarker.AddMark(new PdfMark
            {
                MeasurementUnits = PadesMeasurementUnits.Centimeters,
                PageOption = PdfMarkPageOptions.JustInThisPage,
                PageOptionNumber = 1,
                Elements =
                {
                    new PdfMarkText
                    {
                        // The box spans the full width (Left and Right 0), is 2 cm tall and starts
                        // PublicKeyHashTopMargin cm from the top. The text is centred in it.
                        RelativeContainer = new PadesVisualRectangle
                        {
                            Height = 2f, // 2cm or 0,75in or 57pts
                            Top = PublicKeyHashTopMargin,
                            Left = 0,
                            Right = 0
                        },
                        Texts = new List<PdfTextSection>
                        {
                            new PdfTextSection
                            {
                                // Stamped in 8 pt regular type.
                                Style = PdfTextStyle.Regular,
                                FontSize = 8f,
                                Text = publicKeyHash
                            }
                        },

                        Align = PadesHorizontalAlign.Center
                    }
                }
            });

            // [HSM] Certificate info
            if (cryptoDeviceInfo.HasValue)
            {
                // Added only when device data exists. Without it the HSM box stays blank and the
                // output holds just the hash mark.
                pdfMarker.AddMark(new PdfMark
                {
                    MeasurementUnits = PadesMeasurementUnits.Centimeters,
                    PageOption = PdfMarkPageOptions.JustInThisPage,
                    PageOptionNumber = 1,
                    Elements =
                    {
                        new PdfMarkText
                        {
                            RelativeContainer = new PadesVisualRectangle
                            {
                                Height = 2f, // 2cm or 0,75in or 57pts
                                Top = 5.84, // 2,3in or 165.6pts
                                Left = 0,
                                Right = 0
                            },
                            Texts = new List<PdfTextSection>
                            {
                                new PdfTextSection
                                {
                                    // Uses the same "manufacturer – model – serial" text as the
                                    // generated agreement.
                                    Style = PdfTextStyle.Regular,
                                    FontSize = 8f,
                                    Text = $"{cryptoDeviceInfo.Value.Manufacturer} – {cryptoDeviceInfo.Value.Model} – {cryptoDeviceInfo.Value.SerialNumber}"
                                }
                            },

                            Align = PadesHorizontalAlign.Center
                        }
                    }
                });
            }

            // Applies every added mark while copying streamIn to streamOut. Both marks target only
            // page 1.
            pdfMarker.WriteMarks(streamIn, streamOut);
        }

        /// <summary>
        /// Get the validity string
        /// </summary>
        /// <param name="order">Certificate Order</param>
        /// <returns>String with validity</returns>
        public string GetStringValidity(Order order)
        {
            IList<string> parts = new List<string>();
            // Only values above zero are printed, so zero or negative parts are left out.
            if (order.ValidityPeriod.Years > 0)
            {
                parts.Add(
                    $"{order.ValidityPeriod.Years} {(order.ValidityPeriod.Years > 1 ? "anos" : "ano")}");
            }

            if (order.ValidityPeriod.Months > 0)
            {
                parts.Add(
                    $"{order.ValidityPeriod.Months} {(order.ValidityPeriod.Months > 1 ? "meses" : "mês")}");
            }

            if (order.ValidityPeriod.Days > 0)
            {
                parts.Add(
                    $"{order.ValidityPeriod.Days} {(order.ValidityPeriod.Days > 1 ? "dias" : "dia")}");
            }

            // With three parts the result reads like "1 ano e 2 meses e 3 dias", because every gap
            // uses " e ".
            return String.Join(" e ", parts);
        }

        /// <summary>
        /// Tells callers that this generator can produce audit trails.
        /// </summary>
        public override bool AuditTrailSupported => true;

        /// <summary>
        /// Builds the audit trail PDF: the title, an optional anonymization notice, the order info
        /// sections, an "Eventos" title, and one table per event in the order of trail.Events.
        /// </summary>
        public override async Task GenerateAuditTrailAsync(Order order, AuditTrailModel trail,
            IDictionary<int, EventData> eventDatas, Stream outStream)
        {
            // The info sections are gathered before the document is started, so blob and Amplia
            // reads finish before any page is written.
            var infoSections = await GetAuditTrailInfoSectionsAsync(order, trail);
            // Events with no entry in eventDatas get null data. Select is lazy, so the event
            // sections are built only when AppendRange enumerates them.
            var eventSections = trail.Events.Select(ev => GetAuditTrailEventInfo(ev, eventDatas.TryGetValue(ev.Id, out var val) ? val : null));

            var doc = (await StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, outStream))
                .Append(GetTitleWithSeparators("Trilha de auditoria"))
                .Then(d => 
                {
                    // The notice comes right after the title, ahead of all sections, so a reader
                    // sees it before any anonymized value.
                    if (trail.HasAnonymizedData)
                    {
                        d.Add(GetAuditTrailAnonymizationNotice());
                    }
                }).AppendRange(infoSections.Select(GetAuditTrailSection))
                .Append(GetTitleWithSeparators("Eventos"))
                .AppendRange(eventSections.Select(GetAuditTrailSection));

            doc.Close();
        }
        
        /// <summary>
        /// Full-width single-cell table with a yellow box and centred bold text, drawn only when
        /// the trail has anonymized data.
        /// </summary>
        protected virtual PdfPTable GetAuditTrailAnonymizationNotice()
        {
            return new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 10 }.Append(
                new PdfPCell
                {
                    // Warning box with yellow background and border to emphasize anonymization.
                    Border = Rectangle.BOX,
                    BorderWidth = 0.75f,
                    BorderColor = new BaseColor(240, 192, 96),                  // dark yellow border
                    BackgroundColor = new BaseColor(255, 248, 225),             // light yellow background
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    VerticalAlignment = Element.ALIGN_MIDDLE,
                    UseAscender = true,
                    PaddingTop = 6,
                    PaddingBottom = 8,
                    PaddingLeft = 10,
                    PaddingRight = 10
                }.Append(GetParagraph("Atenção: esta trilha de auditoria está anonimizada e não corresponde à versão original.",
                    new Font(BodyBoldFont) { Color = new BaseColor(138, 90, 0) /* dark orange */ }).Center())
            );
        }

        /// <summary>
        /// Collects the audit trail sections in their printed order. Order, holder, certificate and
        /// validation come first, then each optional section whose data the order holds, in a fixed
        /// sequence. The asynchronous builders are awaited one after another, so the list order
        /// never depends on timing.
        /// </summary>
        protected async Task<List<AuditTrailSection>> GetAuditTrailInfoSectionsAsync(Order order, AuditTrailModel trail)
        {
            var sections = new List<AuditTrailSection>
            {
                GetAuditTrailOrderInfo(order),
                GetAuditTrailHolderInfo(order),
                await GetAuditTrailCertificateInfoAsync(order),
                GetAuditTrailValidationInfo(order)
            };

            // The e-mail validation section appears only when the holder's address is marked
            // verified.
            if (order.Holder.EmailAddressVerified)
            {
                sections.Add(GetAuditTrailHolderEmailValidationInfo(order));
            }

            // Any of the legacy attempt id, the session id or a bypass is enough to add the
            // liveness section. A bypassed check with no ids still gets one.
            if (order.LivenessLastAttemptId != null || order.LivenessSessionId != null || order.LivenessBypassed)
            {
                sections.Add(GetAuditTrailLivenessInfo(order));
            }

            // The pre-validation builder reads PreValidationDocumentMatchSessionId.Value without
            // checking it, so this null check must stay in front of that call.
            if (order.PreValidationDocumentMatchSessionId != null)
            {
                sections.Add(GetAuditTrailPreValidationDocumentInfo(order));
            }
            
            // A zero or negative attempt count leaves face authentication out.
            if (order.FaceAuthenticationCount > 0)
            {
                sections.Add(GetAuditTrailFaceAuthenticationInfo(order));
            }
            
            if (order.VideoIdentificationSessionId != null)
            {
                sections.Add(GetAuditTrailVideoIdentificationInfo(order));
            }

            if (order.ActiveVideoConferenceId != null)
            {
                sections.Add(GetAuditTrailVideoConferenceInfo(order));
            }

            // Biometric sections exist only for BrazilOrder. The order's own transaction and the
            // related transaction are each added when their TCN is not null or empty.
            if (order is BrazilOrder brOrder)
            {
                if (!string.IsNullOrEmpty(brOrder.NorletraPSBioTcn))
                {
                    sections.Add(GetAuditTrailBiometricInfo(other: false, brOrder.NorletraPSBioOperation,
                        brOrder.NorletraPSBioTcn, brOrder.NorletraPSBioStatus));
                }

                if (!string.IsNullOrEmpty(brOrder.NorletraPSBioRelatedTransactionTcn))
                {
                    sections.Add(GetAuditTrailBiometricInfo(other: true,
                        brOrder.NorletraPSBioRelatedTransactionOperation, 
                        brOrder.NorletraPSBioRelatedTransactionTcn,
                        brOrder.NorletraPSBioRelatedTransactionStatus));
                }
            }
            
            // The check is on the order, but the section content comes from
            // trail.ConfirmationAgent, which carries the anonymization flag.
            if (order.ConfirmationAgent != null)
            {
                sections.Add(GetAuditTrailConfirmationInfo(trail.ConfirmationAgent));
            }

            // Any of the three stored agreement artifacts adds the section. Inside, each artifact
            // is reported only if its own id is set.
            if (order.AgreementStorageId != null || order.SignedValidationAgreementStorageId != null || order.AgreementSignatureStorageId != null)
            {
                sections.Add(await GetAuditTrailAgreementInfoAsync(order));
            }

            // The SAF search by order data and the SAF search by query are separate blobs, and
            // either or both may be present.
            if (order.SafSearchByOrderDataStorageId != null)
            {
                sections.Add(await GetAuditTrailSafByOrderDataInfoAsync(order));
            }

            if (order.SafSearchByQueryStorageId != null)
            {
                sections.Add(await GetAuditTrailSafByQueryInfoAsync(order));
            }
            
            return sections;
        }

        /// <summary>
        /// Writes protocol number, certificate type, creation time in the default zone and status.
        /// A null type gives a null value, which prints as an empty cell.
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailOrderInfo(Order order)
        {
            var sec = new AuditTrailSection("Informações do Pedido");

            sec["Protocolo"] = order.Number;
            sec["Tipo de certificado"] = order.Type?.Name;
            sec["Data/Hora da criação"] = order.CreationDate.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();
            sec["Situação"] = order.Status.ToString();

            return sec;
        }

        /// <summary>
        /// The agent name is always set, possibly to null. The validation and approval times are
        /// added only when present, so a pending order shows just the agent row.
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailValidationInfo(Order order)
        {
            var sec = new AuditTrailSection("Informações da validação");

            sec["Nome do agente de validação"] = order.ValidationAgent?.Name;
            if (order.ValidationDate != null)
                sec["Data/Hora da validação"] = order.ValidationDate.Value.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();
            if (order.ApprovalDate != null)
                sec["Data/Hora da aprovação"] = order.ApprovalDate.Value.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();

            return sec;
        }

        /// <summary>
        /// A PS-Bio transaction of the order (other: the related transaction).
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailBiometricInfo(bool other, Api.NorletraPSBio.NorletraPSBioOperationTypes? operation, string tcn, NorletraPSBioStatusModel status)
        {
            var sec = new AuditTrailSection(other ? "Transação biométrica relacionada" : "Transação biométrica");

            sec["TCN"] = tcn;
            sec["Operação"] = operation?.ToString();
            sec["Situação PSBio"] = status?.PsbioStatus;

            return sec;
        }

        /// <summary>
        /// The title is the event type name. The agent name is replaced by the anonymized marker
        /// when flagged. The details row is added only when not null or empty.
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailEventInfo(AuditTrailEventModel ev, EventData data)
        {
            var sec = new AuditTrailSection(ev.Type.ToString());

            sec["Data/Hora"] = ev.Date.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();
            sec["Agente"] = ev.IsAgentAnonymized ? AnonymizedValue : ev.AgentName;
            sec["Endereço IP"] = ev.RemoteIPAddress;
            if (!string.IsNullOrEmpty(ev.Details))
                sec["Detalhes"] = ev.Details;

            return sec;
        }

        /// <summary>
        /// Flattens every holder info list from the format service into one section, skipping null
        /// or empty values. A name that repeats across lists keeps only its last value, because the
        /// indexer replaces the entry.
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailHolderInfo(Order order)
        {
            var sec = new AuditTrailSection("Informações do Titular");

            sec["Natureza jurídica"] = order.HolderType?.Name;
            var holderInfoLists = certificateFormatServiceProvider.GetService(order.Type.Format).GetDocumentHolderInfo(order);
            foreach (var infoList in holderInfoLists)
            {
                foreach (var info in infoList)
                {
                    if (!string.IsNullOrEmpty(info.Value))
                    {
                        sec[info.Name] = info.Value;
                    }
                }
            }

            return sec;
        }

        /// <summary>
        /// The serial number prints as decimal followed by DER hex in parentheses, or an empty
        /// string before one exists. For an issued order, the certificate is downloaded and its
        /// public key is hashed with the same algorithm the agreement names, so the two printed
        /// hashes can be compared. The SHA-1 and SHA-256 thumbprints are added as well.
        /// </summary>
        protected virtual async Task<AuditTrailSection> GetAuditTrailCertificateInfoAsync(Order order)
        {
            var sec = new AuditTrailSection("Informações do Certificado");

            sec["Número de série"] = order.HasSerialNumber ? order.SerialNumber + " (0x" + order.GetSerialNumberDerHexValue() + ")" : "";

            if (order.IsIssued)
            {
                // AmpliaCertificateId.Value is read directly. This relies on IsIssued orders
                // carrying a certificate id.
                var cert = await ampliaService.GetCertificateAsync(order.AmpliaCertificateId.Value);
                var pkiCert = PKCertificate.Decode(cert.Content);
                // The hash covers the encoded subject public key value, not the whole certificate.
                // That is why it differs from the thumbprints below.
                var encodedPubKey = pkiCert.SubjectPublicKey.GetEncodedValue();
                var pubKeyDigest = Constants.PublicKeyDigestAlgorithm.ComputeHash(encodedPubKey);

                // When only one validity date is set, the other side of the " a " text is empty.
                sec["Validade"] = $"{order.CertificateValidityStartDate?.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString()} a {order.CertificateValidityEndDate?.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString()}";
                sec[$"Hash da chave pública ({Constants.PublicKeyDigestAlgorithm.Name})"] = pubKeyDigest.ConvertToHexString();
                sec["Thumbprint (SHA-1)"] = pkiCert.ThumbprintSHA1.ConvertToHexString();
                sec["Thumbprint (SHA-256)"] = pkiCert.ThumbprintSHA256.ConvertToHexString();
            }

            // The revocation time is checked separately from IsIssued, so it is printed whenever a
            // date exists.
            if (order.RevocationDate != null)
            {
                sec["Data/Hora da revogação"] = order.RevocationDate.Value.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();
            }

            return sec;
        }

        /// <summary>
        /// Describes the holder's e-mail check: the address, the fixed OTP method text and the
        /// verification time when it is recorded.
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailHolderEmailValidationInfo(Order order)
        {
            // create the section
            var sec = new AuditTrailSection("Validação do e-mail do titular");

            sec["E-mail validado"] = order.Holder.EmailAddress;
            sec["Método de validação"] = "Código OTP enviado por e-mail";

            if (order.Holder.EmailAddressVerificationDate != null)
                sec["Data/Hora da validação"] =
                    order.Holder.EmailAddressVerificationDate.Value.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();

            return sec;
        }

        /// <summary>
        /// The session and attempt counts are listed only when positive. Success and bypass are
        /// always listed as Sim or Não. The optional ids and date are added after the collection
        /// becomes the section's entries, so they appear after the counts.
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailLivenessInfo(Order order)
        {
            var entries = new NameValueCollection();

            if (order.LivenessSessionCount > 0)
            {
                entries.Add("Número de sessões", order.LivenessSessionCount.ToString());
            }

            if (order.LivenessCount > 0)
            {
                entries.Add("Número de tentativas", order.LivenessCount.ToString());
            }

            entries.Add("Sucesso", order.LivenessSucceeded ? "Sim" : "Não");
            entries.Add("Ignorado", order.LivenessBypassed ? "Sim" : "Não");

            // create the section
            var sec = new AuditTrailSection("Prova de vida", entries);

            if (order.LivenessLastAttemptId != null)
            {
                sec["Identificador da tentativa da prova de vida legado"] = order.LivenessLastAttemptId.Value.ToString();
            }

            if (order.LivenessSessionId != null)
            {
                sec["Identificador da tentativa da prova de vida"] = order.LivenessSessionId.Value.ToString();
            }

            if (order.LivenessDate != null)
            {
                sec["Data/Hora da prova de vida"] =
                    order.LivenessDate.Value.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();
            }

            if (order.LivenessBioSubjectId != null)
            {
                sec["Identificador da biometria cadastrada"] = order.LivenessBioSubjectId.Value.ToString();
            }

            return sec;
        }

        /// <summary>
        /// Attempt count (when positive) and the captured flag come first, then the optional face
        /// match, similarity level and send time. The session id comes last.
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailPreValidationDocumentInfo(Order order)
        {
            var entries = new NameValueCollection();

            if (order.PreValidationDocumentMatchCount > 0)
            {
                entries.Add("Número de tentativas", order.PreValidationDocumentMatchCount.ToString());
            }

            entries.Add("Documento enviado", order.PreValidationDocumentCaptured ? "Sim" : "Não");

            // create the section
            var sec = new AuditTrailSection("Envio do documento de identidade no pré-atendimento", entries);

            if (order.PreValidationDocumentFaceMatched != null)
            {
                sec["Rosto do documento corresponde ao titular"] =
                    order.PreValidationDocumentFaceMatched.Value ? "Sim" : "Não";
            }

            if (order.PreValidationDocumentMatchLevel != null)
            {
                sec["Nível de similaridade do documento"] = order.PreValidationDocumentMatchLevel.Value.ToString();
            }

            if (order.PreValidationDocumentDate != null)
            {
                sec["Data/Hora do envio do documento"] =
                    order.PreValidationDocumentDate.Value.ToDefaultTimeZone(generalConfig.Value)
                        .ToDateTimeGmtString();
            }

            // Has no null check of its own. The caller adds this section only when the session id
            // is set.
            sec["Identificador da sessão de comparação do documento com o rosto"] = order.PreValidationDocumentMatchSessionId.Value.ToString();

            return sec;
        }

        /// <summary>
        /// Both the attempt count and the success flag go into the section. The time and session id
        /// are added only when present.
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailFaceAuthenticationInfo(Order order)
        {
            // create the section
            var sec = new AuditTrailSection("Autenticação facial na videoconferência", new NameValueCollection
            {
                { "Número de tentativas", order.FaceAuthenticationCount.ToString() },
                { "Sucesso", order.FaceAuthenticationSucceeded ? "Sim" : "Não" },
            });

            if (order.FaceAuthenticationDate != null)
            {
                sec["Data/Hora da autenticação facial"] = order.FaceAuthenticationDate.Value.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();
            }

            if (order.FaceAuthenticationSessionId != null)
            {
                sec["Identificador da tentativa da autenticação facial"] = order.FaceAuthenticationSessionId.Value.ToString();
            }

            return sec;
        }

        /// <summary>
        /// The caller checks only ActiveVideoConferenceId, and ActiveVideoConference is
        /// dereferenced directly. The end date and acceptance date rows are added only when set.
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailVideoConferenceInfo(Order order)
        {
            // create the section
            var sec = new AuditTrailSection("Videoconferência", null);

            sec["Data de criação"] = order.ActiveVideoConference!.CreationDate.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();

            if (order.ActiveVideoConference.EndDate != null)
            {
                sec["Data final"] = order.ActiveVideoConference.EndDate.Value.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();
            }

            sec["Usuário aceitou a videoconferência?"] = order.ActiveVideoConference.UserHasAccepted ? "Sim" : "Não";

            if (order.ActiveVideoConference.UserAcceptanceDate != null)
            {
                sec["Data que a videoconferência foi aceita"] = order.ActiveVideoConference.UserAcceptanceDate.Value.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();
            }

            return sec;
        }

        /// <summary>
        /// The section title always appears. Its single row is added only when the session id has a
        /// value.
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailVideoIdentificationInfo(Order order)
        {
            // create the section
            var sec = new AuditTrailSection("Vídeo identificação", null);

            if (order.VideoIdentificationSessionId != null)
            {
                sec["Identificador da tentativa de video identificação"] = order.VideoIdentificationSessionId.Value.ToString();
            }
            
            return sec;
        }

        /// <summary>
        /// Under the Gov flavour the agent identifier is labelled CPF, and under other flavours a
        /// generic label is used. This label and formatAgentIdentifier switch on the same flavour.
        /// </summary>
        private string getAgentIdentifierLabel() => flavourService.Flavour == Api.Flavours.Gov ? "CPF" : "Identificador";
        /// <summary>
        /// The property pattern is false for a null agent, so a null agent gives a null name rather
        /// than the anonymized marker.
        /// </summary>
        private static string getAgentName(AuditTrailAgentModel agent) => agent is { IsAnonymized: true } ? AnonymizedValue : agent?.Name;

        /// <summary>
        /// An anonymized agent shows the marker. Otherwise the identifier is formatted, and a null
        /// agent gives null.
        /// </summary>
        private string getAgentIdentifier(AuditTrailAgentModel agent) =>
            agent is { IsAnonymized: true } ? AnonymizedValue : formatAgentIdentifier(agent?.Identifier);

        private string formatAgentIdentifier(string? identifier)
        {
            if (identifier == null) return null;
            // Only the Gov flavour formats the identifier as a CPF. Other flavours print it as
            // stored.
            return flavourService.Flavour == Api.Flavours.Gov ? Util.FormatCpf(identifier) : identifier;
        }

        /// <summary>
        /// Reports up to three agreement artifacts. The agent-signed agreement is hashed with
        /// ThumbprintAlgorithm and the holder's agreement with AgreementSignatureDigestAlgorithm.
        /// The two hashes therefore may use different algorithms, and each label names its own.
        /// </summary>
        protected virtual async Task<AuditTrailSection> GetAuditTrailAgreementInfoAsync(Order order)
        {
            // create the section
            var sec = new AuditTrailSection("Informações do Termo de Titularidade");

            if (order.SignedValidationAgreementStorageId != null)
            {
                // hashes the signed validation agreement
                var digestAlg = Constants.ThumbprintAlgorithm;
                using (var stream =
                    await blobStorage.OpenReadAsync(BlobStorageFolders.SignedValidationAgreements, order.SignedValidationAgreementStorageId.Value))
                {
                    // Hashes the blob stream as it is read, and the using block closes it
                    // afterwards.
                    var hashValue = await digestAlg.GetCsp().ComputeHashAsync(stream);
                    sec["Hash do termo assinado pelo agente (" + digestAlg.Name + ")"] = Util.ConvertToHexString(hashValue);
                }
            }

            if (order.AgreementStorageId != null)
            {
                // hashes the agreement
                var digestAlg = Constants.AgreementSignatureDigestAlgorithm;
                using (var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Agreements, order.AgreementStorageId.Value))
                {
                    var hashValue = await digestAlg.GetCsp().ComputeHashAsync(stream);
                    sec["Hash do termo assinado pelo titular (" + digestAlg.Name + ")"] = Util.ConvertToHexString(hashValue);
                }
            }
            
            if (order.AgreementSignatureStorageId != null)
            {
                // gets the agreement's signature
                var pem = await blobStorage.GetAsync(BlobStorageFolders.AgreementSignatures, order.AgreementSignatureStorageId.Value);
                // The stored signature is PEM text. It is decoded to raw bytes and printed as a
                // single Base64 string.
                var signature = Util.DecodePem(pem);
                sec["Assinatura do termo pelo titular (PKCS#1)"] = Convert.ToBase64String(signature);
            }

            return sec;
        }

        /// <summary>
        /// Titles the section for a query-based SAF search and delegates reading of the stored blob
        /// to the base helper.
        /// </summary>
        protected virtual async Task<AuditTrailSection> GetAuditTrailSafByQueryInfoAsync(Order order)
        {
            var section = new AuditTrailSection("Informações da Consulta SAF por busca");
            var blobIdStr = order.SafSearchByQueryStorageId!.Value.ToString();
            section = await GetAuditTrailSafByQueryInfoBaseAsync(section, blobIdStr);
            return section;
        }

        /// <summary>
        /// Same as the query variant but reads the blob stored for the search by order data.
        /// </summary>
        protected virtual async Task<AuditTrailSection> GetAuditTrailSafByOrderDataInfoAsync(Order order)
        {
            var section = new AuditTrailSection("Informações da Consulta SAF por dados do pedido");
            var blobIdStr = order.SafSearchByOrderDataStorageId!.Value.ToString();
            section = await GetAuditTrailSafByOrderDataInfoBaseAsync(section, blobIdStr);
            return section;
        }
        
        /// <summary>
        /// Loads the JSON saved for the SAF search by order data and prints its search time, CPF,
        /// name and e-mail. CNPJ and company name are added only when not empty. The null-forgiving
        /// operator means a blob holding JSON null would fail on the first property access.
        /// </summary>
        protected virtual async Task<AuditTrailSection> GetAuditTrailSafByOrderDataInfoBaseAsync(AuditTrailSection section, string blobIdStr)
        {
            var byDataJson = await blobStorage.GetStringAsync(BlobStorageFolders.SafSearchByOrderData, blobIdStr);
            var byDataModel = JsonConvert.DeserializeObject<SafSearchByOrderData>(byDataJson);
            section["Data/Hora da consulta"] = byDataModel!.SearchDate.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();
            section["CPF"] = byDataModel.Cpf;
            section["Nome"] = byDataModel.Name;
            section["Email"] = byDataModel.EmailAddress;
            if (!string.IsNullOrEmpty(byDataModel.Cnpj))
                section["CNPJ"] = byDataModel.Cnpj;
            if (!string.IsNullOrEmpty(byDataModel.OrganizationName))
                section["Razão Social"] = byDataModel.OrganizationName;
            return section;
        }

        /// <summary>
        /// Prints the search time, then one row per resolved feature keyed by its type name, then
        /// the agent and the suspect flag. Two features of the same type leave only the last one,
        /// because the indexer replaces the value.
        /// </summary>
        protected virtual async Task<AuditTrailSection> GetAuditTrailSafByQueryInfoBaseAsync(AuditTrailSection section, string blobIdStr)
        {
            var byQueryJson = await blobStorage.GetStringAsync(BlobStorageFolders.SafSearchByQuery, blobIdStr);
            var byQueryModel = JsonConvert.DeserializeObject<SafSearchByQuery>(byQueryJson);
            section["Data/Hora da consulta"] = byQueryModel!.SearchDate.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString();
            if (byQueryModel.Features != null)
            {
                var features = safCache.GetFeatureValue(byQueryModel.Features);
                foreach (var feature in features)
                {
                    section[feature.Type.Name] = feature.Name;
                }
            }
            // The agent appears as name followed by identifier in parentheses, with no formatting
            // or anonymization applied.
            section["Agente"] = byQueryModel.AgentName + " (" + byQueryModel.AgentIdentifier + ")";
            section["Pedido suspeito"] = byQueryModel.Suspect ? "Sim" : "Não";
            return section;
        }

        /// <summary>
        /// Two rows: the agent name, and the identifier under a label whose wording depends on the
        /// flavour. Both rows show the anonymized marker when the agent is flagged.
        /// </summary>
        protected virtual AuditTrailSection GetAuditTrailConfirmationInfo(AuditTrailAgentModel confirmationAgent) =>
            new AuditTrailSection("Informações da conferência", new NameValueCollection
            {
                { "Nome do agente de conferência", getAgentName(confirmationAgent) },
                { getAgentIdentifierLabel() + " do agente de conferência", getAgentIdentifier(confirmationAgent) }
            });

        /// <summary>
        /// Gets the audit trail table for a section.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <returns>The table.</returns>
        protected PdfPTable GetAuditTrailSection(AuditTrailSection section)
        {
            var table = GetAuditTrailTable();
            table.AddCell(GetAuditTrailHeaderCell(section.Title));

            // AllKeys keeps insertion order, so rows print in the order the builder set them.
            foreach (var key in section.Entries.AllKeys)
            {
                table.AddCell(GetAuditTrailCell(key));
                table.AddCell(GetAuditTrailCell(section[key]));
            }

            return table;
        }

        /// <summary>
        /// Gets the audit trail table.
        /// </summary>
        /// <returns>The table.</returns>
        protected PdfPTable GetAuditTrailTable()
        {
            // Relative widths 33:67 give the name column about a third of the page width.
            return new PdfPTable(new float[] { 33f, 67f }) { WidthPercentage = 100, SpacingBefore = 10 };
        }

        /// <summary>
        /// Gets the header cell of an audit trail section.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The header cell.</returns>
        protected PdfPCell GetAuditTrailHeaderCell(string text)
        {
            // Colspan 2 makes the title fill the whole row of the two-column table, with a grey
            // background and no border.
            return new PdfPCell(GetParagraph(text, BodyBoldFont))
            {
                Colspan = 2,
                Border = 0,
                BackgroundColor = new BaseColor(190, 190, 190)
            };

        }

        /// <summary>
        /// Gets a cell of an audit trail section.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The cell.</returns>
        protected PdfPCell GetAuditTrailCell(string text)
        {
            // Null values become empty cells. Border 2 is iText's bottom-only border, which draws
            // a light rule under each row.
            return new PdfPCell(GetParagraph(text ?? ""))
            {
                Border = 2,
                BorderColor = new BaseColor(211, 211, 211)
            };
        }

        /// <summary>
        /// Holder revocation request letter: the header, then the request title, order info, the
        /// irreversible-revocation statement and the holder signature box.
        /// </summary>
        public override async Task GenerateRevocationRequestLetterAsync(Order order, Stream stream)
        {
            var doc = (await StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, stream))
                .Then(d => appendRevocation(order, d));

            doc.Close();
        }

        private void appendRevocation(Order order, Document doc)
        {
            doc.Append(GetTitleWithSeparators("Solicitação de revogação"))
                .Append(
                    new MultiColumnText()
                        .Then(c =>
                        {
                            // A single column with no fixed height, unlike the two-column 500 pt
                            // block of the agreement.
                            c.AddRegularColumns(40, doc.PageSize.Width - 40, 24, 1);
                        })
                        .Then(c => AppendOrderInfo(order, c)),
                    // revocation request
                    GetTermParagraph("3. Solicitação", BodyBoldFont, SpaceBeforeClausule),
                    GetTermParagraph(
                        "“Eu, titular ou responsável pelo certificado supracitado, solicito a revogação do certificado em questão e declaro estar ciente de que este procedimento é irreversível.”"),
                    // signature placeholders
                    getRevocationRequestLetterSignaturePlaceholder(order)
                );
        }

        /// <summary>
        /// Revocation letter for an agent. It prints the reason text from getRevocationReason and
        /// the request description, each followed by a period, above the signature box of the agent
        /// making the request.
        /// </summary>
        public override async Task GenerateAgentRevocationLetterAsync(Order order, Stream stream,
            StartAgentRevocationRequest request)
        {
            var doc =
                (await StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, stream))
                        .Then(d => appendAgentRevocation(order, d, request)
                );

            doc.Close();
        }

        private void appendAgentRevocation(Order order, Document doc, StartAgentRevocationRequest request)
        {
            // Uses GetParagraph rather than GetTermParagraph for clause 3, so these lines skip the
            // 8 pt leading and justification of the term text.
            doc.Append(GetTitleWithSeparators("Solicitação de revogação"))
                .Append(
                    new MultiColumnText()
                        .Then(c => c.AddRegularColumns(40, doc.PageSize.Width - 40, 24, 1))
                        .Then(c => AppendOrderInfo(order, c)),
                    // revocation request
                    GetParagraph("3. Solicitação", BodyBoldFont, SpaceBeforeClausule),
                    GetParagraph("Razão: " + getRevocationReason(request) + "."),
                    GetParagraph("Descrição: " + request.Description + "."),
                    // signature placeholders
                    getAgentRevocationRequestLetterSignaturePlaceholder()
                );
        }

        /// <summary>
        /// Holder box at half width. The caption is always simple electronic signature, whatever
        /// the certificate type.
        /// </summary>
        private PdfPTable getRevocationRequestLetterSignaturePlaceholder(Order order)
        {
            return new PdfPTable(1) { WidthPercentage = 50, SpacingBefore = 60 }
                .Append(
                    // PdfPCell for holder
                    new PdfPCell
                    {
                        Border = Rectangle.NO_BORDER
                    }.Append(
                        GetTermParagraph("Reservado para o Titular do Certificado", BodyBoldFont),
                        GetLineSeparator(0.6f, 20f),
                        GetTermParagraph(order.Type.Format == (CertificateFormats)2 ? "Responsável pelo certificado" : order.Holder.Name, BodyBoldFont),
                        GetTermParagraph(certificateFormatServiceProvider
                            .GetService(order.Type.Format)
                            .GetHolderIdentifierWithLabel(order), BodyBoldFont),
                        GetTermParagraph("(Assinatura eletrônica simples)", BodyItalicFont)
                        ));
        }

        /// <summary>
        /// Name and identifier come from the agent in the current request, not from the order. The
        /// letter therefore names whoever generates it.
        /// </summary>
        private PdfPTable getAgentRevocationRequestLetterSignaturePlaceholder()
        {
            return new PdfPTable(1) { WidthPercentage = 50, SpacingBefore = 60 }.Append(
                // PdfPCell for agent
                new PdfPCell
                {
                    Border = Rectangle.NO_BORDER
                }.Append(
                    GetParagraph("Reservado para o " + RegistrationAgentLabel + " responsável pela revogação", BodyBoldFont),
                    GetLineSeparator(0.6f, 20f),
                    GetParagraph(requestContext.GetUserAgent().Name, BodyBoldFont),
                    GetParagraph(
                        flavourService.GetIdentifierWithLabel(requestContext.GetUserAgent().Identifier),
                        BodyBoldFont),
                    GetTermParagraph("(Assinatura digital padrão PAdES)", BodyItalicFont)
                ));
        }

        /// <summary>
        /// Two centred bold Helvetica title lines for the CNPJ report, used in place of the order
        /// header.
        /// </summary>
        private IElement[] getRepublicHeader()
        {
            IElement[] header =
            {
                new Paragraph("REPÚBLICA FEDERATIVA DO BRASIL",
                        new Font(Font.HELVETICA, 15, Font.BOLD))
                    {
                        Alignment = Element.ALIGN_CENTER,
                        SpacingBefore = 10
                    },
                new Paragraph("CADASTRO NACIONAL DE PESSOA JURÍDICA",
                        new Font(Font.HELVETICA, 12, Font.BOLD))
                    { SpacingBefore = 5, Alignment = Element.ALIGN_CENTER },
            };

            return header;
        }

        /// <summary>
        /// Loads the background image and stretches it from the bottom-left corner to the full A4
        /// size. It only fills the page when the document is A4.
        /// </summary>
        private IElement getRepublicBackgroundImage()
        {
            
            var assetBytes = resourceLoader.GetFile("br-official-doc-background.png");
            var image = iTextSharp.text.Image.GetInstance(assetBytes);
            image.SetAbsolutePosition(0, 0);
            image.ScaleAbsolute(PageSize.A4.Width, PageSize.A4.Height);
            return image;
        }


        /// <summary>
        /// Starts a document without the order background and header, with the given margins. It
        /// then adds the background image, the two title lines and the report body.
        /// </summary>
        public override void GenerateQueryCnpjEnterprise(Order order, CnpjEnterpriseV2Result result, Stream stream)
        {
            var doc = StartDocumentGeneration(stream, 40, 40, 30, 30)
                .Append(getRepublicBackgroundImage())
                .Append(getRepublicHeader())
                .Then(d => appendQueryCnpjEnterprise(result, d));

            doc.Close();
        }
        /// <summary>
        /// Lays out the registry data in tables. The query time, the main data in two columns, the
        /// CNAEs, the address, the registration status and the additional information come first,
        /// then one cell per partner. The blank cell after the jurisdiction municipality pushes
        /// "Telefones" to the start of a new row. That keeps the two-column table at 14 cells,
        /// seven full rows, so the last pair is not left incomplete.
        /// </summary>
        private void appendQueryCnpjEnterprise(CnpjEnterpriseV2Result result, Document doc)
        {
            doc.Append(
                // table of the basic data
                new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 35 }
                    .Append(
                        getQueryCnpjEnterpriseCell("Data da consulta", timeProvider.Now.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString())
                    ),
                new PdfPTable(2) { WidthPercentage = 100 }.Append(
                    getQueryCnpjEnterpriseCell("CNPJ", Util.FormatCnpj(result.NI)),
                    getQueryCnpjEnterpriseCell("Tipo de estabelecimento", result.TipoEstabelecimento),
                    getQueryCnpjEnterpriseCell("Nome empresarial", result.NomeEmpresarial),
                    getQueryCnpjEnterpriseCell("Nome Fantasia", result.NomeFantasia),
                    getQueryCnpjEnterpriseCell("Natureza jurídica", result.NaturezaJuridica),
                    getQueryCnpjEnterpriseCell("Data da abertura", result.DataAbertura),
                    getQueryCnpjEnterpriseCell("Município jurisdição", result.MunicipioJurisdicao),
                    new PdfPCell { Border = 0 }, // this adds a blank space, valid column
                    getQueryCnpjEnterpriseCell("Telefones", result.Telefones ?? new List<Telefone>()),
                    getQueryCnpjEnterpriseCell("Correio eletrônico", result.CorreioEletronico),
                    getQueryCnpjEnterpriseCell("Capital social", $"{result.CapitalSocial / 100.0:N2} R$"),
                    getQueryCnpjEnterpriseCell("Porte", result.Porte),
                    getQueryCnpjEnterpriseCell("Situação especial", result.SituacaoEspecial),
                    getQueryCnpjEnterpriseCell("Data da situação especial", result.DataSituacaoEspecial)
                ),
                new PdfPTable(1) { WidthPercentage = 100 }.Append(
                    getQueryCnpjEnterpriseCell("CNAE principal", result.CnaePrincipal)
                ),
                new PdfPTable(1) { WidthPercentage = 100 }.Append(
                    getQueryCnpjEnterpriseCell("CNAEs secundárias", result.CnaeSecundarias ?? new List<CodigoDescricao>())
                ),
                GetParagraph("Endereço", BodyBoldFont), // <- address
                new PdfPTable(3) { WidthPercentage = 100, SpacingBefore = 10 }.Append(
                    getQueryCnpjEnterpriseCell("Tipo de logradouro", result.Endereco.TipoLogradouro),
                    getQueryCnpjEnterpriseCell("Logradouro", result.Endereco.Logradouro),
                    getQueryCnpjEnterpriseCell("Número", result.Endereco.Numero),
                    getQueryCnpjEnterpriseCell("Complemento", result.Endereco.Complemento),
                    getQueryCnpjEnterpriseCell("CEP", Util.FormatCep(result.Endereco.Cep)),
                    getQueryCnpjEnterpriseCell("Bairro", result.Endereco.Bairro),
                    getQueryCnpjEnterpriseCell("Município", result.Endereco.Municipio),
                    getQueryCnpjEnterpriseCell("UF", result.Endereco.Uf),
                    getQueryCnpjEnterpriseCell("País", result.Endereco.Pais)
                ),
                GetParagraph("Situação cadastral", BodyBoldFont), // <- cadastral situation
                new PdfPTable(3) { WidthPercentage = 100, SpacingBefore = 10 }.Append(
                    getQueryCnpjEnterpriseCell("Código", result.SituacaoCadastral.Codigo),
                    getQueryCnpjEnterpriseCell("Data", result.SituacaoCadastral.Data),
                    getQueryCnpjEnterpriseCell("Motivo", result.SituacaoCadastral.Motivo)
                ),
                GetParagraph("Informações adicionais", BodyBoldFont), // <- additional informations
                new PdfPTable(3) { WidthPercentage = 100, SpacingBefore = 10 }.Append(
                    getQueryCnpjEnterpriseCell("Optante simples", result.InformacoesAdicionais.OptanteSimples),
                    getQueryCnpjEnterpriseCell("Optante MEI", result.InformacoesAdicionais.OptanteMei),
                    getQueryCnpjEnterpriseCell("Lista períodos simples", result.InformacoesAdicionais.ListaPeriodosSimples)
                ),
                GetParagraph("Sócios", BodyBoldFont), // <- partners
                new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 10 }
                    .Then(t =>
                    {
                        // Only partners with a legal representative and a non-empty CPF are
                        // listed. A null partner list gives null here.
                        var socios = result
                            .Socios?
                            .Where(s => s.RepresentanteLegal != null && !string.IsNullOrEmpty(s.CPF))
                            .ToList();

                        // A null or empty filtered list prints the single "Quadro societário
                        // vazio" cell instead.
                        if(socios?.Any() ?? false)
                        {
                            socios.ForEach(s =>
                            {
                                // The representative appears as name with CPF in parentheses,
                                // followed by the qualification description when it has a value.
                                string representanteLegalInfo = $"{s.RepresentanteLegal.Nome} ({s.RepresentanteLegal.CPF})";
                                if (s.RepresentanteLegal.Qualificacao.HasValue)
                                {
                                    representanteLegalInfo += $" - {s.RepresentanteLegal.Qualificacao.Value.GetDescription()}";
                                }

                                t.Append(new PdfPCell()
                                    .Append(
                                        getQueryCnpjEnterpriseParagraph("Tipo de sócio", s.TipoSocio),
                                        getQueryCnpjEnterpriseParagraph("Nome", s.Nome),
                                        getQueryCnpjEnterpriseParagraph("CPF", Util.FormatCpf(s.CPF)),
                                        getQueryCnpjEnterpriseParagraph("Qualificação", s.Qualificacao),
                                        getQueryCnpjEnterpriseParagraph("Data de inclusão", s.DataInclusao),
                                        getQueryCnpjEnterpriseParagraph("País", s.Pais),
                                        getQueryCnpjEnterpriseParagraph("Representante legal", representanteLegalInfo)
                                    )
                                );
                            });
                        }
                        else
                        {
                            t.Append(
                                new PdfPCell().Append(GetChunk("Quadro societário vazio", BodyRegularFont))
                            );
                        }
                    })
            );
        }

        /// <summary>
        /// Bold "title: " followed by the value, or "-" when the value is null or empty. The other
        /// paragraph overloads convert their value to text and end here.
        /// </summary>
        private Paragraph getQueryCnpjEnterpriseParagraph(string title, string description)
        {
            return new Paragraph()
                .Append(
                    GetChunk(title + ": ", BodyBoldFont),
                    GetChunk(string.IsNullOrEmpty(description) ? "-" : description, BodyRegularFont)
                );
        }
        /// <summary>
        /// A missing enum becomes an empty string, which the string overload prints as "-".
        /// </summary>
        private Paragraph getQueryCnpjEnterpriseParagraph<TEnum>(string title, TEnum? description) where TEnum : struct, Enum
        {
            return getQueryCnpjEnterpriseParagraph(title, description.HasValue ? description.Value.GetDescription() : "");
        }
        /// <summary>
        /// formatDateTime already yields "-" for a missing date.
        /// </summary>
        private Paragraph getQueryCnpjEnterpriseParagraph(string title, DateTime? description)
        {
            return getQueryCnpjEnterpriseParagraph(title, formatDateTime(description));
        }
        /// <summary>
        /// Prints code and description joined by " - ". The description object itself is
        /// dereferenced without a check.
        /// </summary>
        private Paragraph getQueryCnpjEnterpriseParagraph(string title, CodigoDescricao description)
        {
            return getQueryCnpjEnterpriseParagraph(title, $"{description.Codigo} - {description.Descricao}");
        }

        /// <summary>
        /// Bold title paragraph above a regular value paragraph, with "-" for null or empty values.
        /// The other cell overloads convert to text and end here.
        /// </summary>
        private PdfPCell getQueryCnpjEnterpriseCell(string title, string description)
        {
            return new PdfPCell().Append(
                new Paragraph(title, BodyBoldFont),
                new Paragraph(string.IsNullOrEmpty(description) ? "-" : description, BodyRegularFont)
            );
        }
        /// <summary>
        /// A missing enum passes an empty string, which prints as "-".
        /// </summary>
        private PdfPCell getQueryCnpjEnterpriseCell<TEnum>(string title, TEnum? description) where TEnum : struct, Enum
        {
            return getQueryCnpjEnterpriseCell(title, description.HasValue ? description.Value.GetDescription() : "");
        }
        /// <summary>
        /// A missing date passes an empty string, and a present one becomes dd/MM/yyyy.
        /// </summary>
        private PdfPCell getQueryCnpjEnterpriseCell(string title, DateTime? description)
        {
            return getQueryCnpjEnterpriseCell(title, description.HasValue ? formatDateTime(description) : "");
        }
        private PdfPCell getQueryCnpjEnterpriseCell(string title, CodigoDescricao description)
        {
            return getQueryCnpjEnterpriseCell(title, $"{description.Codigo} - {description.Descricao}");
        }
        /// <summary>
        /// Renders the list as a roman-numbered list under the bold title. An empty list leaves
        /// only the title.
        /// </summary>
        private PdfPCell getQueryCnpjEnterpriseCell(string title, List<string> description)
        {
            return new PdfPCell().Append(
                new Paragraph(title, BodyBoldFont),
                GetRomanList(description.Select(d => new ListItem(d, BodyRegularFont)).ToList())
            );
        }
        /// <summary>
        /// Each CNAE becomes "code - description" before the list overload builds the cell.
        /// </summary>
        private PdfPCell getQueryCnpjEnterpriseCell(string title, List<CodigoDescricao> description)
        {
            return getQueryCnpjEnterpriseCell(title, description.Select(cd => $"{cd.Codigo} - {cd.Descricao}").ToList());
        }
        /// <summary>
        /// Each phone becomes "(DDD) number". For example, DDD 11 with 912345678 gives "(11)
        /// 91234-5678".
        /// </summary>
        private PdfPCell getQueryCnpjEnterpriseCell(string title, List<Telefone> description)
        {
            return getQueryCnpjEnterpriseCell(title,
                description.Select(t => $"({t.DDD}) {formatPhone(t.Numero)}").ToList());
        }
        /// <summary>
        /// Each period prints as start and end dates in dd/MM/yyyy, with "-" for a missing end.
        /// </summary>
        private PdfPCell getQueryCnpjEnterpriseCell(string title, List<PeriodoSimples> description)
        {
            return getQueryCnpjEnterpriseCell(title,
                description.Select(t => $"{formatDateTime(t.DataInicio)} - {formatDateTime(t.DataFim)}").ToList());
        }

        /// <summary>
        /// Day and month are zero-padded to two digits and the year to four. Day 5 of month 3
        /// therefore gives "05/03/" followed by the year.
        /// </summary>
        private string formatDateTime(DateTime? date)
        {
            if (!date.HasValue)
                return "-";

            return $"{date.Value.Day:D2}/{date.Value.Month:D2}/{date.Value.Year:D4}";
        }
        /// <summary>
        /// Eight digits split 4-4, for example "12345678" → "1234-5678". Nine digits split 5-4. Any
        /// other length is returned unchanged.
        /// </summary>
        private string formatPhone(string phone)
        {
            if (phone.Length == 8)
                return $"{phone.Substring(0, 4)}-{phone.Substring(4, 4)}";
            if (phone.Length == 9)
                return $"{phone.Substring(0, 5)}-{phone.Substring(5, 4)}";

            return phone;
        }

        /// <summary>
        /// Every term paragraph is justified with 8 pt leading, which keeps the clauses compact in
        /// the columns.
        /// </summary>
        protected override Paragraph GetTermParagraph(string initialChunkText = null,
            Font initialChunkFont = null, int spaceBefore = 0)
        {
            return GetParagraph(initialChunkText, initialChunkFont, spaceBefore).WithLeading(8f).Justify();
        }

        /// <summary>
        /// Prints "Name: " in the regular font and the value in bold. Used for each authority line
        /// of clause 1.
        /// </summary>
        protected Paragraph GetInfoParagraph(NameValue info)
        {
            return GetTermParagraph()
                .Append(GetChunk(info.Name + ": "), GetChunk(info.Value, BodyBoldFont));
        }

        /// <summary>
        /// Puts all non-empty pairs of one holder info list on a single line. A four-space gap goes
        /// before each pair except while the paragraph is still empty.
        /// </summary>
        protected Paragraph GetInfoListParagraph(IEnumerable<NameValue> infoList)
        {
            var paragraph = GetTermParagraph();
            foreach (var info in infoList.Where(nv => nv.HasValue))
            {
                if (paragraph.Chunks.Count > 0)
                {
                    paragraph.Add(GetChunk("    "));
                }

                paragraph.Add(GetChunk(info.Name + ": "));
                paragraph.Add(GetChunk(info.Value, BodyBoldFont));
            }

            return paragraph;
        }

        /// <summary>
        /// Three header lines indented by HeaderIndentLeft: order number, certificate type, and the
        /// order's UpdateDate in the default time zone. Only the second and third lines take
        /// CustomHeaderLeading.
        /// </summary>
        protected override IElement[] GetHeader(Order order)
        {
            IElement[] header =
            {
                GetParagraph()
                    .IndentLeft(HeaderIndentLeft)
                    .Append(
                        GetChunk("Número do pedido: ", HeaderRegularFont),
                        GetChunk(order.Number, HeaderBoldFont)
                    ),
                GetParagraph(
                        leading: CustomHeaderLeading
                    )
                    .IndentLeft(HeaderIndentLeft)
                    .Append(
                        GetChunk("Tipo Certificado: ", HeaderRegularFont),
                        GetChunk(order.Type.Name, HeaderBoldFont)
                    ),
                GetParagraph(
                        leading: CustomHeaderLeading
                    )
                    .IndentLeft(HeaderIndentLeft)
                    .Append(
                        GetChunk("Data/Hora: ", HeaderRegularFont),
                        GetChunk(EngineUtil.ConvertToDefaultTimeZone(order.UpdateDate, generalConfig.Value).ToDateTimeGmtString(),
                            HeaderBoldFont)
                    )
            };

            return header;
        }

        /// <summary>
        /// Title plus an ordered name/value list for one audit trail table. The indexer setter
        /// replaces any existing value for a name instead of adding a second one.
        /// </summary>
        protected class AuditTrailSection
        {
            public string Title { get; }
            /// <summary>
            /// The initializer is replaced by the constructor, which keeps the passed collection or
            /// creates a new one when null.
            /// </summary>
            public NameValueCollection Entries { get; } = new();

            public string this[string name]
            {
                get => Entries[name];
                set => Entries[name] = value;
            }

            public AuditTrailSection(string title, NameValueCollection entries = null)
            {
                Title = title;
                Entries = entries ?? new NameValueCollection();
            }
        }
    }
}
