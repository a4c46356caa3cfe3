/*
 * Builds the Spanish-language PDF documents for certificate orders with iTextSharp: the service
 * agreement in preview, validation and unsigned forms, holder and agent revocation request
 * letters, and a stamping pass that writes key and device details onto page one of an existing
 * agreement PDF. Each public generator starts a document through the base class with background
 * and header, passes it through private builders that append titles, term paragraphs, tables and
 * lists, and then closes it. Per-format services from the certificate format provider supply
 * holder data, identifiers and the certificate type name. Agreement clauses change with the
 * order's key media type and, for Paraguay types, with the certificate subtype. Audit trails are
 * not produced.
 */
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.Pki.Pdf;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using iTextSharp.text;
using iTextSharp.text.pdf;
using DocumentExtensions = iTextSharp.text.pdf.DocumentExtensions;
using ListItemExtensions = iTextSharp.text.pdf.ListItemExtensions;
using MultiColumnTextExtensions = iTextSharp.text.pdf.MultiColumnTextExtensions;
using PdfPCellExtensions = iTextSharp.text.pdf.PdfPCellExtensions;
using PdfPTableExtensions = iTextSharp.text.pdf.PdfPTableExtensions;
using ParagraphExtensions = iTextSharp.text.pdf.ParagraphExtensions;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;

/// <summary>
/// Fills the base generator's hooks (background asset, titles, spacing, header, order info, term
/// paragraph style) and adds the text that is specific to these documents. Every document method
/// takes the order as its only data source, apart from the agent letter, which also reads the
/// current user and the revocation request.
/// </summary>
public class CaldeniaDocumentGenerator : BaseDocumentGenerator
{
    /// <summary>
    /// Gives the service for the order's certificate format. Holder info, the holder identifier
    /// label and the certificate type denominator all come from that service, looked up each time
    /// by order.Type.Format.
    /// </summary>
    private readonly CertificateFormatServiceProvider certificateFormatServiceProvider;
    /// <summary>
    /// Read only for the time zone used when converting the order's update date in the header.
    /// </summary>
    private readonly IOptions<GeneralConfig> generalConfig;
    /// <summary>
    /// Also passed to the base constructor. Here it is read for the HSM serial number line of the
    /// agreement.
    /// </summary>
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    /// <summary>
    /// Handed to order.GetIssueKey1 so that the first issue key can be obtained for the subject
    /// notices.
    /// </summary>
    private readonly IDataProtectionProvider dataProtectionProvider;
    /// <summary>
    /// Builds the repository, revocation and issue addresses that are printed as link-styled
    /// chunks.
    /// </summary>
    private readonly UrlProvider urlProvider;
    /// <summary>
    /// Formats the registration agent's identifier with its label in the agent revocation letter.
    /// </summary>
    private readonly IFlavourService flavourService;
    /// <summary>
    /// Supplies the current user agent, whose name and identifier sign the agent revocation letter.
    /// </summary>
    private readonly RequestContext requestContext;
    /// <summary>
    /// Its DisableIssueKey1 setting decides whether the agreement preview shows the first issue
    /// key.
    /// </summary>
    private readonly IOptions<OrderConfig> orderConfig;

    protected override string BackgroundImageAssetName => "pdf-background-caldenia";
    
    protected override string DossierDocumentsTitle => "3. Documentos del titular";

    protected override string DossierTitle => "Datos de Solicitud de Certificado";

    /// <summary>
    /// Space before the numbered section headings ("1.", "2.", "3.") in the order info and the
    /// revocation letters. It is smaller than the spacing of 10 used for agreement term paragraphs.
    /// </summary>
    protected override int SpaceBeforeClausule => 4;

    public CaldeniaDocumentGenerator(
        ICustomizableAssetLoader customizableAssetLoader,
        CertificateFormatServiceProvider certificateFormatServiceProvider,
        IOptions<GeneralConfig> generalConfig,
        IDataProtectionProvider dataProtectionProvider,
        UrlProvider urlProvider,
        IFlavourService flavourService,
        HolderRepository holderRepository,
        IStringLocalizer<BaseDocumentGenerator> localizer,
        BlobStorage blobStorage,
        ILogger<CaldeniaDocumentGenerator> logger,
        HolderFileTypeService holderFileTypeService,
        RequestContext requestContext,
        IOptions<AppGeneralConfig> appGeneralConfig,
        IOptions<OrderConfig> orderConfig
        ) : base(customizableAssetLoader, localizer, holderFileTypeService, logger, holderRepository, blobStorage, appGeneralConfig)
    {
        this.certificateFormatServiceProvider = certificateFormatServiceProvider;
        this.generalConfig = generalConfig;
        this.dataProtectionProvider = dataProtectionProvider;
        this.urlProvider = urlProvider;
        this.flavourService = flavourService;
        this.requestContext = requestContext;
        this.appGeneralConfig = appGeneralConfig;
        this.orderConfig = orderConfig;
    }

    /// <summary>
    /// Preview that is shown before signing. It contains the header, the subject notices with issue
    /// keys and the issue address, and then the full agreement, with no signature blocks.
    /// </summary>
    public override async Task GenerateAgreementPreviewAsync(Order order, Stream stream)
    {
        // The start call returns the document. Each Then runs one builder on it, and the builders
        // run in this order, so the notices always come before the agreement.
        var doc = (await StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, stream))
            .Then(d => appendSubjectNotices(order, d))
            .Then(d => appendAgreement(order, d));
        doc.Close();
    }

    /// <summary>
    /// Writes sections 1 and 2 into the given column. Section 1 holds the certification and
    /// registration authority contact pairs, one paragraph each. Section 2 holds the holder info
    /// groups from the format service, one paragraph per group. A group whose items all lack a
    /// value is dropped before conversion, so no empty line is printed.
    /// </summary>
    protected override void AppendOrderInfo(Order order, MultiColumnText multiColumnText)
    {
        multiColumnText
            .Append(GetParagraph(
                "1. Identificación de la Autoridad Certificadora - AC y de la Autoridad de Registro - AR",
                BodyBoldFont, SpaceBeforeClausule))
            .AppendConverting(getInfoParagraph, getAuthorityInfo(order.RegistrationAuthority))
            .Append(GetParagraph(
                "2. Identificación de Titular de Certificado.", BodyBoldFont, SpaceBeforeClausule))
            .AppendConverting(getInfoListParagraph,
                certificateFormatServiceProvider.GetService(order.Type.Format).GetDocumentHolderInfo(order)
                    .Where(infoList => infoList.Any(info => info.HasValue)).ToArray());
    }

    /// <summary>
    /// Renders one pair as "Name: " in the regular font followed by the value in bold, for example
    /// "Teléfono: " then the phone number.
    /// </summary>
    private Paragraph getInfoParagraph(NameValue info)
    {
        return GetParagraph().Append(
            GetChunk(info.Name + ": "),
            GetChunk(info.Value, BodyBoldFont));
    }

    /// <summary>
    /// Lists the authority's certification authority details first and its own details second,
    /// using the same labels for both. The order of the array is the order in which they print.
    /// Pairs without a value are filtered out, so an authority with no site link prints three lines
    /// for that half instead of four.
    /// </summary>
    private NameValue[] getAuthorityInfo(RegistrationAuthority ra)
    {
        return new[]
        {
            new NameValue("Nombre de AC", ra.CertificationAuthority.Name),
            new NameValue("Sitio web", ra.CertificationAuthority.SiteLink),
            new NameValue("Correo electrónico", ra.CertificationAuthority.EmailAddress),
            new NameValue("Teléfono", ra.CertificationAuthority.FormattedPhone),
            new NameValue("Nombre de AR", ra.Name),
            new NameValue("Sitio web", ra.SiteLink),
            new NameValue("Correo electrónico", ra.EmailAddress),
            new NameValue("Teléfono", ra.FormattedPhone)
        }.Where(nv => nv.HasValue).ToArray();
    }

    /// <summary>
    /// Puts every valued pair of a group on a single paragraph. Pairs whose HasValue is false are
    /// skipped here even when other items in the group have values.
    /// </summary>
    private Paragraph getInfoListParagraph(IEnumerable<NameValue> infoList)
    {
        var p = GetParagraph();
        foreach (var info in infoList.Where(nv => nv.HasValue))
        {
            // The four-space separator goes in only once the paragraph already holds chunks, so
            // pairs A and B give "A: x    B: y" with no leading gap before the first pair.
            if (p.Chunks.Count > 0)
            {
                p.Add(GetChunk("    "));
            }
            p.Add(GetChunk(info.Name + ": "));
            p.Add(GetChunk(info.Value, BodyBoldFont));
        }

        return p;
    }
    
    /// <summary>
    /// Holder-facing revocation request: header, title, sections 1 and 2, the fixed declaration and
    /// a signature block for the holder.
    /// </summary>
    public override async Task GenerateRevocationRequestLetterAsync(Order order, Stream stream)
    {
        var doc = (await StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, stream))
            .Then(d => appendRevocation(order, d));
        doc.Close();
    }

    /// <summary>
    /// The one-column MultiColumnText spans from x = 40 to the page width minus 40. On a 595-point
    /// wide A4 page that is 40 to 555, a 515-point column. The 24-point gutter has no effect with a
    /// single column. AppendOrderInfo fills the column before it is appended to the document.
    /// </summary>
    private void appendRevocation(Order order, Document doc)
    {
        doc
            .Append(GetTitleWithSeparators("Solicitud de revocación"))
            .Append(new MultiColumnText().Then(c => c.AddRegularColumns(40, doc.PageSize.Width - 40, 24f, 1))
                .Then(c => AppendOrderInfo(order, c)))
            .Append(
                GetParagraph("3. Solicitud", BodyBoldFont, SpaceBeforeClausule),
                GetParagraph(
                    @"""Yo, titular o responsable del citado certificado, solicito la revocación del certificado en cuestión y declaro que soy consciente de que este procedimiento es irreversible."""),
                getRevocationRequestLetterSignaturePlaceholder(order)
                );
    }

    /// <summary>
    /// Same layout as the holder letter, but section 3 carries the reason and description from the
    /// agent's request and the signature block names the logged-in registration agent.
    /// </summary>
    public override async Task GenerateAgentRevocationLetterAsync(Order order, Stream stream, StartAgentRevocationRequest request)
    {
        var doc = (await StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, stream))
            .Then(d => appendAgentRevocation(order, d, request));
        doc.Close();
    }

    private void appendAgentRevocation(Order order, Document doc, StartAgentRevocationRequest request)
    {
        doc
            .Append(GetTitleWithSeparators("Solicitud de revocación"))
            .Append(new MultiColumnText().Then(c => c.AddRegularColumns(40, doc.PageSize.Width - 40, 24f, 1))
                .Then(c => AppendOrderInfo(order, c)))
            .Append(
                GetParagraph("3. Solicitud", BodyBoldFont, SpaceBeforeClausule),
                GetParagraph(@"Razón: " + getRevocationReason(request) + "."),
                GetParagraph(@"Descripción: " + request.Description + "."),
                getAgentRevocationRequestLetterSignaturePlaceholder()
                );
    }

    /// <summary>
    /// Half-width single-cell table placed 60 points below the request text. It has a heading, a
    /// signing line, the holder's name, the holder identifier with its format-specific label, and
    /// an italic note that a simple electronic signature applies.
    /// </summary>
    private PdfPTable getRevocationRequestLetterSignaturePlaceholder(Order order)
    {
        return new PdfPTable(1) {WidthPercentage = 50, SpacingBefore = 60f}
            .Append(
            new PdfPCell() {Border = 0}.Append(
            GetParagraph("Reservado para el Titular del Certificado", BodyBoldFont),
            GetLineSeparator(),
            GetParagraph(order.Holder.Name, BodyBoldFont),
            GetParagraph(certificateFormatServiceProvider.GetService(order.Type.Format).GetHolderIdentifierWithLabel(order), BodyBoldFont),
            GetParagraph(@"(Firma electrónica sencilla)", BodyItalicFont)
            ));
    }

    /// <summary>
    /// Same half-width block as the holder's, filled from the request context's current user agent.
    /// Its identifier is formatted by the flavour service instead of the certificate format
    /// service. There is no signature-type note.
    /// </summary>
    private PdfPTable getAgentRevocationRequestLetterSignaturePlaceholder()
    {
        return new PdfPTable(1) { WidthPercentage = 50, SpacingBefore = 60f }
            .Append(
            new PdfPCell() { Border = 0 }.Append(
            GetParagraph("Reservado para el Agente de Registro responsable de la revocación", BodyBoldFont),
            GetLineSeparator(),
            GetParagraph(requestContext.GetUserAgent().Name, BodyBoldFont),
            GetParagraph(flavourService.GetIdentifierWithLabel(requestContext.GetUserAgent().Identifier), BodyBoldFont)
            ));
    }

    /// <summary>
    /// Agreement meant for signing during validation. It is followed by a two-column row of blank
    /// signing lines for registration agents 1 and 2, and then a half-width blank line for the
    /// holder.
    /// </summary>
    public override async Task GenerateValidationAgreementAsync(Order order, Stream stream, Melsano.Pki.PKCertificate sealCert = null)
    {
        (await StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, stream))
            .Then(d => appendAgreement(order, d))
            .Append(getAgreementAgentsSignaturePlaceHolders())
            .Append(getAgreementHolderSignaturePlaceHolders())
            .Close();
    }

    /// <summary>
    /// Stamps text onto page 1 of an existing agreement PDF, reading streamIn and writing the
    /// result to streamOut. Positions are in centimetres. Each mark uses a 2 cm tall box with zero
    /// left and right offsets and right-aligned 8-point text, so the text lines up with the right
    /// edge.
    /// </summary>
    public override void FillAgreementBlanks(string publicKeyHash, CryptoDeviceInfo? cryptoDeviceInfo, Stream streamIn, Stream streamOut)
    {
        // ThrowIfSignedPdf is false for this marker, so the marking is not stopped on that check.
        var marker = new PdfMarker {ThrowIfSignedPdf = false};
        marker.AddMark(new PdfMark
        {
            MeasurementUnits = Melsano.Pki.Pades.PadesMeasurementUnits.Centimeters,
            PageOption = PdfMarkPageOptions.SinglePage,
            PageOptionNumber = 1,
            Elements = new List<PdfMarkElement>
            {
                new PdfMarkText
                {
                    // The box starts 4.62 cm from the top of page 1. The public key hash is
                    // written there as given.
                    RelativeContainer = new Melsano.Pki.Pades.PadesVisualRectangle
                    {
                        Height = 2,
                        Top = 4.62,
                        Left = 0,
                        Right = 0
                    },
                    Texts = new List<PdfTextSection>
                    {
                        new PdfTextSection {Style = PdfTextStyle.Normal, FontSize = 8, Text = publicKeyHash}
                    },
                    Align = Melsano.Pki.Pades.PadesHorizontalAlign.Right
                }
            }
        });

        // The device line is written only when device info is supplied. With null, only the hash
        // mark is written.
        if (cryptoDeviceInfo != null)
        {
            marker.AddMark(new PdfMark
            {
                MeasurementUnits = Melsano.Pki.Pades.PadesMeasurementUnits.Centimeters,
                PageOption = PdfMarkPageOptions.SinglePage,
                PageOptionNumber = 1,
                Elements = new List<PdfMarkElement>
                {
                    new PdfMarkText
                    {
                        // Second box at 6.31 cm from the top, 1.69 cm below the hash box, so the
                        // two 2 cm boxes do not overlap.
                        RelativeContainer = new Melsano.Pki.Pades.PadesVisualRectangle
                        {
                            Height = 2,
                            Top = 6.31,
                            Left = 0,
                            Right = 0
                        },
                        Texts = new List<PdfTextSection>
                        {
                            new PdfTextSection
                            {
                                // Joins the three device fields with en dashes. For example,
                                // manufacturer A, model B and serial 123 print as "A – B – 123".
                                Style = PdfTextStyle.Normal, FontSize = 8,
                                Text =
                                    $"{cryptoDeviceInfo.Value.Manufacturer} – {cryptoDeviceInfo.Value.Model} – {cryptoDeviceInfo.Value.SerialNumber}"
                            }
                        },
                        Align = Melsano.Pki.Pades.PadesHorizontalAlign.Right
                    }
                }
            });
        }

        // The marks take effect only here, after every AddMark call. Marks added after WriteMarks
        // would not be in the output.
        marker.WriteMarks(streamIn, streamOut);
    }
    
    /// <summary>
    /// Agreement body in a fixed order: title with the upper-cased type denominator, the optional
    /// HSM line, opening terms, type-specific terms and closing terms. The type-specific step
    /// throws for unsupported certificate types, which aborts the whole document.
    /// </summary>
    private void appendAgreement(Order order, Document doc, string publicKeyHash = null, CryptoDeviceInfo? cryptoDeviceInfo = null)
    {
        doc
            .Append(GetTitleWithSeparators("Contrato de Prestación de Servicio de Confianza\n" + certificateFormatServiceProvider.GetService(order.Type.Format).GetCertificateTypeDenominator(order).ToUpper()))
            .Append(getFirmaAgreementHsmSerialNumber(order))
            .Append(getAgreementFirstTerms(order))
            .Append(getAgreementCertificateTypeTerms(order.Type))
            .Append(getAgreementLastTerms(order));
    }

    /// <summary>
    /// Term paragraphs in this document are justified, with the first line indented 25 points and a
    /// leading of 8, while keeping the base's optional bold lead-in chunk and space before.
    /// </summary>
    protected override Paragraph GetTermParagraph(string initialChunkText = null, Font initialChunkFont = null, int spaceBefore = 10)
    {
        return ParagraphExtensions.Justify(ParagraphExtensions.WithFirstLineIdent(
            GetParagraph(initialChunkText, initialChunkFont, spaceBefore).WithLeading(8), 25f));
    }

    /// <summary>
    /// Returns the HSM serial line only when a serial number is configured and the order's key type
    /// uses file key media. In every other case it returns null.
    /// </summary>
    private IElement getFirmaAgreementHsmSerialNumber(Order order)
    {
        if (!string.IsNullOrEmpty(appGeneralConfig.Value.HsmSerialNumber)
            && order.Type.KeyMediaType == Api.KeyMediaTypes.File)
        {
            return GetParagraph(@"Número de serie del HSM: " + appGeneralConfig.Value.HsmSerialNumber);
        }

        return null;
    }

    /// <summary>
    /// Opening clauses. The first line shows the certificate serial number followed by its DER hex
    /// value in parentheses with a 0x prefix, or "--" when the order has no serial number yet. The
    /// repository address comes from the URL provider, with a built-in address passed as the second
    /// argument.
    /// </summary>
    private IElement[] getAgreementFirstTerms(Order order)
    {
        IElement[] ret = new[]
        {
            GetParagraph(@"Número de serie del certificado: "
                         + (order.HasSerialNumber
                             ? order.SerialNumber + " (0x" + order.GetSerialNumberDerHexValue() + ")"
                             : "--")),
            GetTermParagraph(
                    @"El presente CONTRATO referencia el contenido, los derechos y obligaciones derivados de los servicios del Prestador Cualificado de Servicios de Confianza CALDENIA S.A. (en adelante CALDENIA S.A.) en el marco de la")
                .Append(GetChunk(@" INFRAESTRUCTURA DE CLAVE PÚBLICA DEL PARAGUAY ", BodyBoldFont))
                .Append(GetChunk(@"y establecidos en la Declaración de Prácticas de Certificación (en adelante DPC) de CALDENIA S.A., y las Políticas de Certificación de cada tipo de certificado (en adelante PC).")),
            GetTermParagraph(
                    @"Los servicios de confianza de CALDENIA S.A. se encuentran regidos legal, técnica y operativamente por la DPC y PC, y sus actualizaciones posteriores, así como por documentación complementaria suministrada al Titular del certificado. La DPC y PC, y sus actualizaciones, se encuentran publicadas y disponibles en la dirección web ")
                .Append(GetChunk(urlProvider.GetRepositoryUrl(order.RegistrationAuthority,
                    @"http://www.trust-provider.example/repositorio-de-documentos-publicos/"), BodyLinkFont))
        };

        return ret;
    }

    /// <summary>
    /// Picks the clauses that depend on the certificate type. Type patterns are checked in order:
    /// Brazil and Cabo Verde types get a single empty chunk, which adds nothing visible. Paraguay
    /// types are then split by subtype.
    /// </summary>
    private IElement[] getAgreementCertificateTypeTerms(CertificateType certificateType)
    {
        IElement[] ret;
        
        switch (certificateType)
        {
            case BrazilCertificateType:
            case CaboVerdeCertificateType:
                ret = new IElement[]
                {
                    new Chunk()
                };
                break;
            case ParaguayCertificateType pct:
                // Each supported Paraguay subtype gets two term paragraphs: a definition of that
                // certificate and the holder's request for issuance. Signature, seal and tax
                // signature differ only in wording. Any other subtype throws
                // NotSupportedException.
                ret = pct.ParaguayType switch
                {
                    Amplia.Api.CertificateFormatting.PkiParaguayCertificateTypes.DigitalSignature =>
                        new Paragraph[]
                        {
                            GetTermParagraph(@"Certificado cualificado de firma electrónica: ", spaceBefore: 10)
                                .Append(GetChunk(
                                    "un certificado de firma electrónica que ha sido expedido por un PCSC y que cumple los requisitos establecidos en el artículo 43 de la ley N.º 6822/2021.")),
                            GetTermParagraph(@"Solicitud de emisión de Certificado cualificado de firma electrónica: ",
                                    spaceBefore: 10)
                                .Append(GetChunk(
                                    @"CALDENIA S.A. tiene por demostrado que el titular del certificado ha solicitado la emisión del Certificado de firma electrónica que le obliga al cumplimiento de las condiciones aquí establecidas y las que están estipuladas en las DPC y PC. Los datos suministrados por el titular del certificado son verdaderos debido a lo cual la misma renuncia al ejercicio de cualquier acción judicial, administrativa, pública o privada contra CALDENIA S.A. por el suministro de manera culposa o dolosa de información falsa, liberando de toda responsabilidad a CALDENIA S.A."))
                        },
                    Amplia.Api.CertificateFormatting.PkiParaguayCertificateTypes.DigitalSeal =>
                        new Paragraph[]
                        {
                            GetTermParagraph(@"Certificado cualificado de sello electrónico: ", spaceBefore: 10)
                                .Append(GetChunk(
                                    "un certificado de sello electrónico que ha sido expedido por un PCSC y que cumple los requisitos establecidos en el artículo 43 de la ley N.º 6822/2021.")),
                            GetTermParagraph(@"Solicitud de emisión de Certificado cualificado de sello electrónico: ",
                                    spaceBefore: 10)
                                .Append(GetChunk(
                                    @"CALDENIA S.A. tiene por demostrado que el titular del certificado ha solicitado la emisión del Certificado de sello electrónico que le obliga al cumplimiento de las condiciones aquí establecidas y las que están estipuladas en las DPC y PC. Los datos suministrados por el titular del certificado son verdaderos debido a lo cual la misma renuncia al ejercicio de cualquier acción judicial, administrativa, pública o privada contra CALDENIA S.A. por el suministro de manera culposa o dolosa de información falsa, liberando de toda responsabilidad a CALDENIA S.A."))
                        },
                    Amplia.Api.CertificateFormatting.PkiParaguayCertificateTypes.DigitalTaxSignature =>
                        new Paragraph[]
                        {
                            GetTermParagraph(@"Certificado Cualificado Tributario: ", spaceBefore: 10)
                                .Append(GetChunk(
                                    @"certificado expedido por un Prestador Cualificado de Servicios de Confianza, el cual podrá ser utilizado para todos los fines convencionales ante el Sistema Marangatu, Sistema Integrado de Facturación Electrónica Nacional, otros Sistemas de Información administrados por la Subsecretaría de Estado de Tributación (SET) así como otros usos afines autorizados por la Autoridad de Aplicación.")),
                            GetTermParagraph(@"Solicitud de Emisión de Certificado Cualificado Tributario: ",
                                    spaceBefore: 10)
                                .Append(GetChunk(
                                    @"CALDENIA S.A. tiene por demostrado que el Titular del certificado ha solicitado la emisión del Certificado que le obliga al cumplimiento de las condiciones aquí establecidas y las que están estipuladas en las DPC y PC. Los datos suministrados por el Titular del certificado son verdaderos debido a lo cual, la misma renuncia al ejercicio de cualquier acción judicial, administrativa, pública o privada contra CALDENIA S.A. por el suministro de manera culposa o dolosa de información falsa, liberando de toda responsabilidad a CALDENIA S.A."))
                        },
                    _ => throw new NotSupportedException()
                };
                break;
            // Any certificate type other than the three handled above also throws
            // NotSupportedException, so the agreement cannot be produced for it.
            default:
                throw new NotSupportedException();
        }

        return ret;
    }

    /// <summary>
    /// Closing clauses: holder obligations, provider obligations, relying party obligations, then
    /// the general clauses. Entries marked as file key media only become null for other key media
    /// types. These are the two last holder obligations, the revocation of service authorization
    /// and the private key protection follow-up. Lists are indented 25 points, matching the term
    /// paragraph indent.
    /// </summary>
    private IElement[] getAgreementLastTerms(Order order)
    {
        return new IElement[]
        {
            GetTermParagraph(@"Obligaciones del Titular del Certificado.", BodyBoldFont, 10),
            GetTermParagraph(@"El ", null, 10)
                .Append(GetChunk(@"Titular del Certificado: ", BodyBoldFont))
                .Append(GetChunk(@" Además de las obligaciones que derivan de la ", null))
                .Append(GetChunk(
                    @"LEY N.º 6822/2021 ""DE LOS SERVICIOS DE CONFIANZA PARA LAS TRANSACCIONES ELECTRÓNICAS, DEL DOCUMENTO ELECTRÓNICO Y LOS DOCUMENTOS TRANSMISIBLES ELECTRÓNICOS""",
                    BodyBoldFont))
                .Append(GetChunk(
                    @", las que la modifiquen o reemplacen y su reglamentación, el Titular del Certificado del Servicio ofrecido por CALDENIA S.A.:", null)),
            GetPdfList(new List<ListItem>
            {
                new ListItem(
                    @"Declara conocer la DPC y PC, y se compromete a cumplir los requisitos jurídicos, técnicos y operativos descritos en las mismas y sus actualizaciones, así como en la restante documentación suministrada por CALDENIA S.A.", BodyRegularFont),
                new ListItem(
                    @"Garantiza la veracidad, totalidad y actualidad de la información que haya de constar en el certificado, así como aquella información suministrada por el mismo.", BodyRegularFont),
                new ListItem(
                    @"Acepta que el uso de la clave privada correspondiente a la clave pública contenida en el certificado solamente será permitido una vez que el Titular del certificado haya aceptado el presente Contrato y haya aceptado el certificado emitido.", BodyRegularFont),
                new ListItem(
                    @"Junto con la recepción del Certificado, aceptará implícitamente el mismo y todas las obligaciones y responsabilidades derivadas de su uso, consecuentemente, el mero uso del Certificado implica la aceptación de todas las condiciones aquí establecidas, así como las que derivan de la legislación vigente en la materia, las DPC y PC.", BodyRegularFont),
                new ListItem(
                    @"Se obliga al uso de los certificados emitidos por CALDENIA S.A. acorde únicamente a lo dispuesto en la DPC y su PC. Los certificados emitidos tienen como periodo de validez el indicado en el certificado y una vez expirado o revocado el certificado, su uso queda expresamente prohibido.", BodyRegularFont),
                new ListItem(@"Protegerá su clave privada del uso no autorizado.", BodyRegularFont),
                new ListItem(@"Notificará a CALDENIA S.A. sobre:", BodyRegularFont)
                    .Append(GetRomanList(new List<ListItem>
                        {
                            new ListItem(@"El compromiso potencial de su clave privada;", BodyRegularFont),
                            new ListItem(
                                @"La pérdida de control sobre su clave privada, debido al compromiso de los datos de activación o por cualquier otra causa;",
                                BodyRegularFont),
                            new ListItem(@"La pérdida o robo de esta;", BodyRegularFont),
                            new ListItem(
                                @"Las inexactitudes o cambios que deban reflejarse en el contenido del certificado tales como cambios de nombre, de representación o similares;",
                                BodyRegularFont),
                            new ListItem(
                                @"Cualquier situación que comprometa la seguridad del certificado y no utilizarlo una vez expirado o notificada su revocación.",
                                BodyRegularFont)
                        }
                    )),
                new ListItem(
                    @"En los casos en que el titular de certificado solicite un nuevo Certificado debido a bloqueo de contraseñas, pérdida o expiración de su Certificado, o cualquier otro motivo que hubiere, el mismo tendrá un nuevo costo. Se exceptúan los casos en que aplique la Política de Reembolsos.", BodyRegularFont),
                new ListItem(
                    @"En todo caso, se compromete a cumplir todas las obligaciones que se establecen para el Titular del certificado en la DPC y PC.", BodyRegularFont),
                order.KeyMediaType == Api.KeyMediaTypes.File
                ? new ListItem(
                    @"En algunos casos, los documentos firmados o sellados electrónicamente por el titular del certificado podrán ser conservados, por lo que el titular declara estar conforme a esta cláusula.", BodyRegularFont) : null,
                order.KeyMediaType == Api.KeyMediaTypes.File
                    ? new ListItem(
                        @"Manifiesta la aprobación de los servicios de generación o gestión de datos de creación de firma electrónica y/o sello electrónico.",
                        BodyRegularFont)
                    : null

            }, 25f),
            GetTermParagraph(@"Obligaciones de CALDENIA S.A. como Prestador Cualificado de Servicios de Confianza.", BodyBoldFont, 10),
            GetTermParagraph(@"Además de las obligaciones que derivan de la", null, 10)
                .Append(GetChunk(
                    @" LEY N.º 6822/2021 ""DE LOS SERVICIOS DE CONFIANZA PARA LAS TRANSACCIONES ELECTRÓNICAS, DEL DOCUMENTO ELECTRÓNICO Y LOS DOCUMENTOS TRANSMISIBLES ELECTRÓNICOS"" ", BodyBoldFont))
                .Append(GetChunk(@"las que la modifiquen o reemplacen y su reglamentación, CALDENIA S.A. se compromete a:",
                    null)),
            GetPdfList(new List<ListItem>
            {
                new ListItem(
                    @"Comprobar la identidad y circunstancias personales de los Solicitantes de Certificado;",
                    BodyRegularFont),
                new ListItem(
                    @"Comprobar que el interesado en solicitar la emisión del Certificado está en posesión de la Clave Privada correspondiente a la Clave Pública que posteriormente constará en el Certificado;",
                    BodyRegularFont),
                new ListItem(
                    @"Proporcionar al solicitante la información de la Declaración de Prácticas de Certificación, e informarlo de sus deberes y responsabilidades con respecto al uso de certificados; de acuerdo con la información suministrada en la solicitud.",
                    BodyRegularFont),
                new ListItem(
                    @"Verificar que la información contenida en el Certificado es exacta y refleja los datos aportados por el solicitante;",
                    BodyRegularFont),
                new ListItem(@"Emitir y entregar el certificado.", BodyRegularFont),
                new ListItem(
                    @"No almacenar ni copiar las claves privadas ni datos de creación de firma del Titular del certificado;",
                    BodyRegularFont),
                new ListItem(
                    @"Demostrar la fiabilidad necesaria para prestar servicios de certificación;",
                    BodyRegularFont),
                new ListItem(
                    @"Garantizar que puede determinarse con precisión la fecha y la hora en las que se expidió un Certificado o se extinguió o revocó su vigencia;",
                    BodyRegularFont),
                new ListItem(
                    @"Emplear personal con la cualificación, conocimiento y experiencia necesarios para la prestación de los servicios de confianza ofrecidos y los procedimientos de seguridad y de gestión adecuados en el ámbito de la certificación electrónica;",
                    BodyRegularFont),
                new ListItem(
                    @"Utilizar instalaciones, tecnología y productos fiables que doten de la seguridad técnica, y en su caso criptográfica, a los procesos de certificación a los que sirve de soporte;",
                    BodyRegularFont),
                new ListItem(
                    @"En todo caso, se compromete a cumplir todas las obligaciones que se establecen para CALDENIA S.A. en la DPC y PC.",
                    BodyRegularFont)
            }, 25f),
            GetTermParagraph(@"Obligaciones de la parte usuaria.", BodyBoldFont, 10),
            GetPdfList(new List<ListItem>
            {
                new ListItem(
                    @"Tener pleno conocimiento de las garantías y responsabilidades aplicables en la aceptación y uso de los certificados en los que confía, y aceptar sujetarse a las mismas.",
                    BodyRegularFont),
                new ListItem(
                    @"Limitar la fiabilidad de los certificados a los usos permitidos de los mismos, de conformidad con la DPC y PC.",
                    BodyRegularFont),
                new ListItem(
                    @"Verificar la validez de los certificados en el momento de realizar cualquier operación basada en los mismos, asumiendo su responsabilidad en la correcta comprobación de su estado.",
                    BodyRegularFont)
            }, 25f),
            GetTermParagraph(@"Modificaciones al certificado: ", BodyBoldFont, 10)
                .Append(GetChunk(
                    @"CALDENIA S.A. no podrá modificar un certificado que ya ha sido emitido, ya que para rectificar o cancelar cualquier dato es necesario revocar su certificado.",
                    null)),
            GetTermParagraph("Vigencia del Certificado: ", BodyBoldFont, 10)
                .Append(GetChunk(
                    @"el período de vigencia del certificado es de " + getStringValidity(order) +
                    @", el cual comienza en la fecha y la hora en que es emitido por CALDENIA S.A. y termina en la fecha y la hora en que expira o se revoca el mismo.",
                    null)),
            GetTermParagraph(@"Pérdida de eficacia de los certificados: ", BodyBoldFont, 10)
                .Append(GetChunk(
                    @"Los certificados emitidos quedarán sin efecto, además del vencimiento del periodo de validez, cuando se produzca una revocación; cuando se inutilice el soporte del certificado; ante resolución judicial o administrativa que ordene la pérdida de eficacia; por inexactitudes graves en los datos aportados por el solicitante y por fallecimiento del titular del certificado. Otras condiciones para la pérdida de eficacia se recogen en la DPC y PC.",
                    null)),
            GetTermParagraph(@"Revocación de los certificados: ", BodyBoldFont, 10)
                .Append(GetChunk(
                    @"Además de las estipulaciones normativas sobre la revocación de certificados, CALDENIA S.A. queda facultada a revocar los certificados cuyo costo no sea pagado en su totalidad. En los casos que la obligación de pago recaiga sobre terceros y siempre que los certificados no estén vinculados a otros servicios proveídos por CALDENIA S.A., se notificará al Titular del certificado de la situación y se dará oportunidad al mismo a abonar el costo de dicho certificado a fin de evitar la revocación. En todos los casos de incumplimiento de pago por parte del Titular del certificado, CALDENIA S.A., podrá atribuirse el derecho a la revocación del Certificado Cualificado emitido. Para la revocación de este certificado, puede realizarla en la dirección web ",
                    null))
                .Append(GetChunk($"{urlProvider.GetRevocationUrl(order.RegistrationAuthority)}", BodyLinkFont))
                .Append(GetChunk(
                    @", mediante la inserción de las claves de emisión 1 y 2, o puede acercarse personalmente en las oficinas de CALDENIA.",
                    null)),
            order.KeyMediaType == Api.KeyMediaTypes.File ? GetTermParagraph(@"Revocación de autorización de prestación de servicios: ", BodyBoldFont, 10)
                .Append(GetChunk(
                    @"Los titulares del certificado podrán revocar la autorización otorgada a CALDENIA S.A. de la gestión de datos de creación de firma electrónica y/o sello electrónico., para lo cual deberán solicitar la revocación de su certificado al mismo. Formalizada la revocación, CALDENIA S.A. ejecutará de manera inmediata, la eliminación de la clave privada del usuario almacenada en el dispositivo criptográfico por este custodiado.",
                    null)) : null,
            GetTermParagraph(@"Confidencialidad y privacidad de información: ", BodyBoldFont, 10)
                .Append(GetChunk(
                    @"CALDENIA S.A. respeta las condiciones de confidencialidad y seguridad del Contrato con las normas vigentes respectivas. Salvo la información contenida en el certificado, la suministrada por los Titulares del certificado, a los Prestadores Cualificados de Servicios de Confianza se considerará PRIVADA y CONFIDENCIAL y en esa medida no se podrá utilizar para fines distintos a aquellos para los que fueron recolectados ni divulgar sin autorización expresa y escrita de los Titulares del certificado, o signatarios.",
                    null)),
            GetTermParagraph(@"Repositorio público de información: ", BodyBoldFont, 10)
                .Append(GetChunk(@"CALDENIA S.A. dispone del sitio web ", null))
                .Append(GetChunk($"{urlProvider.GetRepositoryUrl(order.RegistrationAuthority, @"https://www.trust-provider.example")}", BodyLinkFont))
                .Append(GetChunk(
                    @" donde mantiene un Repositorio público que permite libre acceso para lectura de la documentación e información vinculada a sus funciones, y a las partes usuarias verificar la revocación de un Certificado.",
                    null)),
            GetTermParagraph(@"Política de Reembolsos: ", BodyBoldFont, 10)
                .Append(GetChunk(
                    @"CALDENIA S.A. podrá reembolsar al solicitante de certificados la totalidad del importe abonado por los mismos o podrá realizar su reemisión sin costo alguno, cuando: (a) el solicitante presenta un reclamo sobre dicho certificado dentro de los 15 días posteriores a su fecha de emisión, y (b) dicho reclamo obedezca a una falla en el certificado u error en la emisión del mismo por parte de CALDENIA S.A. Pasados los 15 días posteriores a la fecha de emisión del certificado, se entenderá total aceptación del certificado emitido y del servicio brindado por CALDENIA S.A., y no se realizarán reembolsos ni devoluciones de ningún tipo.",
                    null)),
            GetTermParagraph(@"Fuerza Mayor: ", BodyBoldFont, 10)
                .Append(GetChunk(
                    @"Las partes no están obligadas a cumplir con los términos de este contrato en caso de presentarse causales de fuerza mayor o casos fortuitos consecuente de un hecho imprevisible e inevitable, fuera del control de la parte afectada, que impidan el desempeño de sus obligaciones; en cuyo caso, dicha parte deberá notificar a la otra tan pronto como lo permita el hecho de fuerza mayor señalado, independientemente de las medidas que adopte para subsanar el hecho fortuito o de fuerza mayor acaecido.",
                    null)),
            GetTermParagraph(@"Resolución de disputas: ", BodyBoldFont, 10)
                .Append(GetChunk(
                    @"CALDENIA S.A. podrá someter cualquier cuestión litigiosa que pudiera surgir en el ejercicio de su actividad a un medio alternativo, a la vía judicial, de solución de conflictos. No obstante, en el caso de que alguna de las partes contrarias a ella no acepte el procedimiento extrajudicial, todas las partes deben someterse expresamente a los Juzgados y Tribunales de la ciudad capital de la República del Paraguay, con renuncia a su propia jurisdicción si fuese otra.",
                    null)),
            order.KeyMediaType == Api.KeyMediaTypes.File ?
            GetTermParagraph(@"Seguimiento para la protección de la clave privada del titular: ", BodyBoldFont, 10)
                .Append(GetChunk(
                    @"CALDENIA S.A. realiza seguimientos para los siguientes servicios: provisión de almacenamiento de claves privadas, servicios de firma y/o sello y verificación de firmas y/o sellos electrónicos cualificados, para el exclusivo efecto de proteger de la clave privada del titular.", null)): null,
            GetTermParagraph(@"Contrato: ", BodyBoldFont, 10)
                .Append(GetChunk(
                    @"El presente Contrato de Prestación de Servicios de Confianza se regirá por las leyes de la República del Paraguay y, en especial, por la",
                    null))
                .Append(GetChunk(
                    @" LEY N.º 6822/2021 ""DE LOS SERVICIOS DE CONFIANZA PARA LAS TRANSACCIONES ELECTRÓNICAS, DEL DOCUMENTO ELECTRÓNICO Y LOS DOCUMENTOS TRANSMISIBLES ELECTRÓNICOS""",
                    BodyBoldFont))
                .Append(GetChunk(@", su decreto reglamentario, y demás normativas vigentes que rigen la materia.",
                    null))
        };
    }
    
    /// <summary>
    /// Full-width two-column row with blank signing lines for two registration agents, 60 points
    /// below the agreement. The cells have no borders and 8 points of right padding.
    /// </summary>
    private PdfPTable getAgreementAgentsSignaturePlaceHolders()
    {
        return new PdfPTable(2) {WidthPercentage = 100, SpacingBefore = 60f}
            .Append(
                new PdfPCell() {Border = 0, PaddingRight = 8f}.Append(
                    GetParagraph("Reservado para el Agente de Registro 1", BodyBoldFont),
                    GetLineSeparator()
                ),
                new PdfPCell() {Border = 0, PaddingRight = 8f}.Append(
                    GetParagraph("Reservado para el Agente de Registro 2", BodyBoldFont),
                    GetLineSeparator()
                ));
    }

    /// <summary>
    /// Blank holder signing line at half width, with no extra spacing. It follows the agents' row
    /// directly in the validation agreement.
    /// </summary>
    private PdfPTable getAgreementHolderSignaturePlaceHolders()
    {
        return new PdfPTable(1) {WidthPercentage = 50}.Append(
                new PdfPCell() {Border = 0, PaddingLeft = 8f}.Append(
                    GetParagraph("Reservado para el Titular del Certificado", BodyBoldFont),
                    GetLineSeparator()
                ));
    }

    /// <summary>
    /// Holder block for the unsigned agreement. Unlike the blank version, it prints the holder's
    /// name and labelled identifier under the line and sits 60 points below the text.
    /// </summary>
    private PdfPTable getAgreementHolderSignaturePlaceHolder(Order order)
    {
        return new PdfPTable(1) {WidthPercentage = 50, SpacingBefore = 60f}.Append(
            new PdfPCell() {Border = 0}.Append(
                GetParagraph("Reservado para el Titular del Certificado", BodyBoldFont),
                GetLineSeparator(),
                GetParagraph(order.Holder.Name, BodyBoldFont),
                GetParagraph(certificateFormatServiceProvider.GetService(order.Type.Format).GetHolderIdentifierWithLabel(order), BodyBoldFont)
            ));
    }

    /// <summary>
    /// Three header lines, each indented 150 points: the order number, the certificate type name,
    /// and the order's update date converted to the configured default time zone and formatted as a
    /// GMT date-time string.
    /// </summary>
    protected override IElement[] GetHeader(Order order)
    {
        IElement[] ret = new[]
        {
            GetParagraph().IndentLeft(150)
                .Append(GetChunk(@"Solicitud: ", HeaderRegularFont), GetChunk(order.Number, HeaderBoldFont)),
            GetParagraph().IndentLeft(150).Append(GetChunk(@"Tipo de certificado: ", HeaderRegularFont),GetChunk(order.Type.Name, HeaderBoldFont)),
            GetParagraph().IndentLeft(150).Append(GetChunk(@"Fecha/Hora: ", HeaderRegularFont),
                GetChunk(Melsano.Spa.Engine.EngineUtil.ConvertToDefaultTimeZone(order.UpdateDate, generalConfig.Value).ToDateTimeGmtString(),
                    HeaderBoldFont)),
        };
        return ret;
    }

    private void appendSubjectNotices(Order order, Document doc)
    {
        // Whether the first issue key is shown depends on the order and on the DisableIssueKey1
        // setting together. The same flag also changes the label suffix for the second key below.
        var useIssueKey1 = order.UsesIssueKey1(orderConfig.Value.DisableIssueKey1);
        // When the first key is not used, a null takes its place in the appended elements. The
        // second key is never printed, only a note that it will be sent by email and SMS once the
        // order is approved.
        doc.Append(GetTitleWithSeparators("Información al titular"))
        .Append(
            useIssueKey1 ? 
                GetKeyTable("Clave de emisión 1: ", order.GetIssueKey1(dataProtectionProvider)) :
                null,
            GetParagraph().Append(
                GetChunk("Clave de emisión" + Util.GetIssueKey2Suffix(!useIssueKey1) + ": "), 
                GetChunk(@"(se enviará por correo electrónico y SMS una vez aprobado el pedido)", BodyItalicFont)),
            GetParagraph().Append(
                GetChunk(@"Para emitir su certificado, acceda a: "),
                GetChunk(urlProvider.GetIssueUrl(order), HeaderLinkFont)));
    }

    /// <summary>
    /// Builds the validity wording used in the agreement from the non-zero parts of the period,
    /// with singular or plural Spanish units, joined by " e ". For example, 1 year, 6 months and 0
    /// days gives "1 año e 6 meses". 2 years alone gives "2 años". All three at zero gives an empty
    /// string.
    /// </summary>
    private string getStringValidity(Order order)
    {
        var stringValues = new List<string>();
        if (order.ValidityPeriod.Years > 0)
        {
            stringValues.Add($"{order.ValidityPeriod.Years} {(order.ValidityPeriod.Years > 1 ? "años" : "año")}");
        }

        if (order.ValidityPeriod.Months > 0)
        {
            stringValues.Add($"{order.ValidityPeriod.Months} {(order.ValidityPeriod.Months > 1 ? "meses" : "mes")}");
        }

        if (order.ValidityPeriod.Days > 0)
        {
            stringValues.Add($"{order.ValidityPeriod.Days} {(order.ValidityPeriod.Days > 1 ? "días" : "día")}");
        }

        return string.Join(" e ", stringValues);
    }

    /// <summary>
    /// Unsigned validation agreement: header, the full agreement and a named holder signature
    /// block. It has no agent rows.
    /// </summary>
    public override async Task GenerateValidationAgreementUnsignedAsync(Order order, Stream stream, string publicKeyHash, CryptoDeviceInfo? cryptoDeviceInfo)
    {
        (await StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, stream))
            .Then(d => appendAgreement(order, d, publicKeyHash, cryptoDeviceInfo))
            .Append(getAgreementHolderSignaturePlaceHolder(order))
            .Close();
    }

    /// <summary>
    /// This generator does not build audit trails. Every call throws NotSupportedException, so
    /// callers must not route audit trail requests here.
    /// </summary>
    public override Task GenerateAuditTrailAsync(Order order, AuditTrailModel trail, IDictionary<int, EventData> eventDatas,
        Stream outStream)
    {
        throw new NotSupportedException();
    }
}
