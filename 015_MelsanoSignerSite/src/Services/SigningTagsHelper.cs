/*
 * Builds a PDF of signing tags by drawing marks onto an empty template PDF, one landscape page per
 * signer. Each page shows a logo, a QR code for the document's validation page, the validation
 * code, a sentence on the kind of signature, the signer's description with an icon, and a
 * validation link. GenerateSigningTagsAsync is the entry point: it loads assets, signers and
 * visual settings into instance fields, then calls createSigningTagsDocument once per signer. That
 * method starts a fresh PdfMark and calls the add* helpers in a fixed order. Each helper places
 * its elements at manifestVerticalOffset and then advances it, so the order of calls sets the
 * vertical layout. The generation state lives in fields that every call overwrites, so calls on
 * one instance must not overlap.
 */
using Melsano.Spa.Engine.Services;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.Signer.Site.Services
{
    public class SigningTagsHelper : ISigningTagsHelper
    {
        /// <summary>
        /// Font sizes for the title, for ordinary text and for the validation code line.
        /// </summary>
        private const int TitleFontSize = 13;
        private const int NormalFontSize = 9;
        private const int CodeFontSize = 10;

        /// <summary>
        /// Vertical sizes in centimeters, matching the marks' Centimeters unit: one text line, the
        /// title and the code line. addVerificationLink multiplies LineHeight by the measured line
        /// count.
        /// </summary>
        private const double LineHeight = 0.74;
        private const double TitleHeight = 0.8;
        private const double CodeLineHeight = 0.6;

        /// <summary>
        /// Converts centimeters to PDF points (72 points per inch, 2.54 cm per inch). For a 14.7 cm
        /// width the marker page is 14.7 × 28.34 ≈ 416.6 points wide.
        /// </summary>
        private const double PointFactor = 28.34;

        private const string NotAvailableResource = "notAvailable";

        /// <summary>
        /// Page size and margins in centimeters; the constructor replaces these starting values
        /// with the SigningTagsConfig values.
        /// </summary>
        private double pageHeight = 9.8;
        private double pageWidth = 14.7;
        private double pageMarginTop = 2.3;
        private double pageMarginRight = 0.2;
        private double pageMarginBottom = 0.7;
        private double pageMarginLeft = 3.5;

        private readonly IResourceLoader resourceLoader;
        private readonly IStringLocalizer<PrinterFriendlyHelper> printerFriendlyLocalizer;
        private readonly ICustomizableAssetLoader customizableAssetLoader;
        private readonly SignatureService signatureService;
        private readonly IVerificationCodeFormatter verificationCodeFormatter;
        private readonly ExceptionBuilder exception;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly PkiMarkHelper pkiMarkHelper;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly SigningTagsConfig signingTagsConfig;
        private readonly Uri siteUri;
        private readonly Uri validationUri;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly SettingService settingService;
        private readonly SocialNameFormatter socialNameFormatter;

        // Generation state (per-request) will be initialized in each public method.
        private byte[] logoImage;
        /// <summary>
        /// The template bytes seed the PdfContext used to measure text, and they are also the base
        /// stream the marks are finally written onto.
        /// </summary>
        private byte[] emptySigningTagPdf;
        /// <summary>
        /// pdfMarker collects one mark per signer and manifestMark is the mark being filled for the
        /// current signer. manifestPageNumber feeds each mark's PageOptionNumber.
        /// manifestVerticalOffset is the running top, in centimeters inside the mark's container,
        /// for the next element.
        /// </summary>
        private PdfMarker pdfMarker;
        private PdfContext pdfContext;
        private PdfMark manifestMark;
        private int manifestPageNumber;
        private double manifestVerticalOffset;
        /// <summary>
        /// getDescription reads this for every signer to decide whether to hide owner information
        /// and whether to show the signer identifier.
        /// </summary>
        private VisualRepresentationSettings visualRepresentationSettings;

        public SigningTagsHelper(IResourceLoader resourceLoader,
            IOptions<GeneralConfig> generalConfig,
            IStringLocalizer<PrinterFriendlyHelper> printerFriendlyLocalizer,
            ICustomizableAssetLoader customizableAssetLoader,
            SignatureService signatureService,
            IVerificationCodeFormatter verificationCodeFormatter,
            ExceptionBuilder exception,
            IOptions<SigningTagsConfig> signingTagsOptions,
            IdentifierHandlerProvider identifierHandlerProvider,
            PkiMarkHelper pkiMarkHelper,
            IOptions<AppGeneralConfig> appGeneralConfig,
            SettingService settingService,
            SocialNameFormatter socialNameFormatter)
        {
            this.socialNameFormatter = socialNameFormatter;
            this.resourceLoader = resourceLoader;
            this.printerFriendlyLocalizer = printerFriendlyLocalizer;
            this.customizableAssetLoader = customizableAssetLoader;
            this.signatureService = signatureService;
            this.verificationCodeFormatter = verificationCodeFormatter;
            this.exception = exception;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.pkiMarkHelper = pkiMarkHelper;
            this.appGeneralConfig = appGeneralConfig;
            this.signingTagsConfig = signingTagsOptions.Value;
            this.generalConfig = generalConfig;
            // SiteUrl must be an absolute URI, or the Uri constructor throws UriFormatException.
            this.siteUri = new Uri(generalConfig.Value.SiteUrl);
            // Only the AbsolutePath of this URI is used later, combined with siteUri.
            this.validationUri = appGeneralConfig.Value.GetDocumentValidationUri(generalConfig.Value);
            // The configured geometry sets both the marker's page size and each mark's container
            // margins.
            this.pageHeight = signingTagsConfig.PageHeight;
            this.pageWidth = signingTagsConfig.PageWidth;
            this.pageMarginTop = signingTagsConfig.PageMarginTop;
            this.pageMarginRight = signingTagsConfig.PageMarginRight;
            this.pageMarginBottom = signingTagsConfig.PageMarginBottom;
            this.pageMarginLeft = signingTagsConfig.PageMarginLeft;
            this.settingService = settingService;
        }

        /// <summary>
        /// Returns a new stream with the signing-tags PDF built on the template; the signed file is
        /// only read to list its signers. Without a document, no flow actions, signature type,
        /// security context or subscription are passed, and CAdES is not forced.
        /// </summary>
        public async Task<MemoryStream> GenerateSigningTagsAsync(MemoryStream signedFile, string mimeType, string key, Document? document = null)
        {
            (this.logoImage, _) = await this.customizableAssetLoader.GetRequiredAssetAsync("icp-brasil-line.png");
            // The formatted code appears uppercased in the header and is also the last segment of
            // the QR link.
            var verificationCode = verificationCodeFormatter.Format(key);
            var forceCadesSignature = document?.ForceCadesSignature ?? false;

            // The page size is given in points: the width and height in centimeters are each
            // multiplied by PointFactor.
            this.pdfMarker = this.pkiMarkHelper.CreateMarker(true, false, new PdfPageTemplate
            {
                CustomPageSize = new PadesSize(pageWidth * PointFactor, pageHeight * PointFactor)
            });

            this.pdfMarker.AddMetadata("Author", this.generalConfig.Value.SiteName);

            // A config switch decides whether signatures are validated while the signers are
            // listed.
            var checkSignatureValidation = this.appGeneralConfig.Value.EnableSignatureValidationWhenGeneratingManifest;
            var signers = await this.signatureService.GetSignersAsync(signedFile, mimeType,
                checkSignatureValidation, document?.FlowActions, forceCadesSignature, false, document?.SignatureType, document?.SecurityContextId);

            // A null or empty signer list ends in an API error with the requirements-not-met code
            // and a localized message, and nothing is generated.
            if (signers == null || signers.Count < 1)
            {
                throw exception.Api(ErrorCodes.TheActionCannotBeCompletedBecauseTheRequirementsAreNotMet,
                    this.printerFriendlyLocalizer["NoSignersForSigningTags"]);
            }

            this.visualRepresentationSettings = await settingService.GetVisualRepresentationSettingsAsync(document?.SubscriptionId);

            (this.emptySigningTagPdf, _) = await this.customizableAssetLoader.GetRequiredAssetAsync("empty-signing-tag.pdf");
            // The context comes from the same template bytes, so ComputeRequiredArea measures text
            // against the page the marks are drawn on.
            this.pdfContext = PdfContext.Create(this.emptySigningTagPdf);

            this.manifestPageNumber = 1;
            this.manifestVerticalOffset = this.pageMarginTop;

            // The first signer fills the template's existing page (addNewPage false). RemoveAt(0)
            // then drops that signer from the returned list, so the loop handles only the rest,
            // each on a new page.
            this.createSigningTagsDocument(signers.First(), verificationCode, false);
            signers.RemoveAt(0);

            foreach (var signer in signers)
            {
                this.manifestVerticalOffset = this.pageMarginTop;

                this.createSigningTagsDocument(signer, verificationCode, true);
                // The counter advances after each mark, so with three signers the second and third
                // marks get PageOptionNumber 1 and 2.
                this.manifestPageNumber++;
            }

            // The marks are written onto a fresh MemoryStream over the template bytes, not onto
            // the signed file.
            return this.pdfMarker.WriteMarksToStream(new MemoryStream(this.emptySigningTagPdf));
        }


        /* Creation helpers */
        private void createSigningTagsDocument(SignerDto signer, string validationCode, bool addNewPage)
        {
            // The relative part begins with the validation URI's absolute path, which starts with
            // a slash. Uri resolution therefore drops any path in siteUri and keeps only its
            // scheme and host, with the code added as the last path segment.
            var validationLink = new Uri(this.siteUri, validationUri.AbsolutePath + "/" + validationCode);

            // Element Top values are relative to the mark's container, which already carries the
            // page margins, so each signer's layout starts from 0.
            this.manifestVerticalOffset = 0;

            // The first signer gets SinglePage and later signers get NewPage. CustomPaperSize
            // takes height and then width, without PointFactor, in landscape orientation.
            this.manifestMark = new PdfMark
            {
                PageOptimization = new PadesPageOptimization
                {
                    PaperSize = PaperSizes.Custom,
                    CustomPaperSize = new PadesSize(pageHeight, pageWidth),
                    PageOrientation = PageOrientations.Landscape
                },
                MeasurementUnits = PadesMeasurementUnits.Centimeters,
                PageOption = addNewPage ? PdfMarkPageOptions.NewPage : PdfMarkPageOptions.SinglePage,
                PageOptionNumber = this.manifestPageNumber,
                Container = new PadesVisualRectangle()
                {
                    Top = pageMarginTop,
                    Bottom = pageMarginBottom,
                    Right = pageMarginRight,
                    Left = pageMarginLeft
                }
            };

            // Order matters: each call places its block at the current offset and then advances
            // it, so reordering these calls moves blocks on the page.
            addManifestHeader(validationLink, validationCode);
            addManifestParagraphBeforeSignatures(signer.IsElectronic);
            addManifestSigner(signer);
            addVerificationDescription();
            // Unlike the QR code, the bottom link points at the bare validation path, without the
            // code.
            addVerificationLink(new Uri(siteUri, validationUri.AbsolutePath ?? ""));

            this.pdfMarker.AddMark(this.manifestMark);
        }

        private void addManifestHeader(Uri validationLink, string validationCode)
        {
            // The logo and the QR code are both 1.9 cm squares. The whole header advances the
            // offset by 1.9 plus 0.4 padding, that is 2.3 cm.
            var imageHeight = 1.9;

            byte[] qrCode;
            using (var qrGenerator = new QRCodeGenerator())
            {
                // The QR code encodes the full validation link with medium error correction.
                // GetGraphic(10) renders 10 pixels per module as PNG bytes.
                using (var qrCodeData = qrGenerator.CreateQrCode(validationLink.AbsoluteUri, QRCodeGenerator.ECCLevel.M))
                {
                    using (var qrCodeFactory = new PngByteQRCode(qrCodeData))
                    {
                        qrCode = qrCodeFactory.GetGraphic(10);
                    }
                }
            }

            // The logo sits at the left and the QR code at the right; the three text lines start
            // 2.1 cm from the left (image width plus 0.2). Their tops relative to the offset are:
            // title -0.2, label -0.2+0.8+0.1 = 0.7, code -0.2+0.8+0.2+0.3 = 1.1. The code line
            // therefore ends at 1.7, inside the 1.9 cm image height.
            List<PdfMarkElement> manifestData =
            [
                new PdfMarkImage
                {
                    RelativeContainer = new PadesVisualRectangle
                    {
                        Height = imageHeight,
                        Top = manifestVerticalOffset,
                        Width = imageHeight,
                        Left = 0
                    },
                    ImageContent = this.logoImage
                },
                new PdfMarkImage
                {
                    RelativeContainer = new PadesVisualRectangle
                    {
                        Height = imageHeight,
                        Top = manifestVerticalOffset,
                        Width = imageHeight,
                        Right = 0
                    },
                    ImageContent = qrCode
                },
                new PdfMarkText
                {
                    RelativeContainer = new PadesVisualRectangle
                    {
                        Height = TitleHeight,
                        Top = manifestVerticalOffset - 0.2,
                        Right = 0,
                        Left = imageHeight + 0.2
                    },
                    Texts = [
                        new PdfTextSection() {
                                Style = PdfTextStyle.Bold,
                                FontSize = TitleFontSize,
                                Text = this.printerFriendlyLocalizer["signatures-manifest-straight"].Value
                            }
                        ]
                },
                new PdfMarkText
                {
                    RelativeContainer = new PadesVisualRectangle
                    {
                        Height = LineHeight,
                        Top = manifestVerticalOffset - 0.2 + TitleHeight + 0.1,
                        Right = 0,
                        Left = imageHeight + 0.2
                    },
                    Texts = [
                        new PdfTextSection() {
                                Style = PdfTextStyle.Bold,
                                FontSize = NormalFontSize,
                                Text = this.printerFriendlyLocalizer["validation-code"].Value.ToUpperInvariant()
                            }
                        ]
                },
                new PdfMarkText
                {
                    RelativeContainer = new PadesVisualRectangle
                    {
                        Height = CodeLineHeight,
                        Top = manifestVerticalOffset - 0.2 + TitleHeight + 0.2 + 0.3,
                        Right = 0,
                        Left = imageHeight + 0.2
                    },
                    Texts = [
                        new PdfTextSection() {
                                Style = PdfTextStyle.Normal,
                                FontSize = CodeFontSize,
                                Text = validationCode.ToUpperInvariant()
                            }
                        ]
                }
            ];

            addManifestElements(manifestData, imageHeight, 0.4);
        }

        /// <summary>
        /// The signer's IsElectronic flag chooses the electronic or digital wording. The sentence
        /// takes one 0.74 cm line with no padding.
        /// </summary>
        private void addManifestParagraphBeforeSignatures(bool isElectronic)
        {
            var height = LineHeight;

            var text = new PdfMarkText
            {
                RelativeContainer = new PadesVisualRectangle
                {
                    Height = height,
                    Top = manifestVerticalOffset,
                    Left = 0,
                    Right = 0
                },
                Texts = [
                    new PdfTextSection() {
                            Style = PdfTextStyle.Normal,
                            FontSize = NormalFontSize,
                            Text = isElectronic ? printerFriendlyLocalizer["document-electronically-signed-by"] : printerFriendlyLocalizer["document-digitally-signed-by"]
                        }
                    ]
            };

            addManifestElement(text, height, 0);
        }

        private void addManifestSigner(SignerDto signer)
        {
            // The 1.258 cm height lets the description wrap. The text is indented 0.8 cm so the
            // 0.5 cm icon, lowered 0.2 cm, sits to its left.
            var height = 1.258;
            var leftOffset = 0.8;
            var signerText = new PdfMarkText
            {
                RelativeContainer = new PadesVisualRectangle
                {
                    Height = height,
                    Top = manifestVerticalOffset,
                    Left = leftOffset,
                    Right = 0
                },
                Texts = [
                    new PdfTextSection() {
                            Style = PdfTextStyle.Normal,
                            FontSize = NormalFontSize,
                            Text = getDescription(signer)
                        }
                    ]
            };

            // PkiMarkHelper picks the icon file for this signer and IResourceLoader loads it. Both
            // elements advance the offset together by the text's height.
            var manifestData = new List<PdfMarkElement>
            {
                new PdfMarkImage
                {
                    RelativeContainer = new PadesVisualRectangle
                    {
                        Height = 0.5,
                        Top = manifestVerticalOffset + 0.2,
                        Width = 0.5,
                        Left = 0
                    },
                    ImageContent = resourceLoader.GetFile(pkiMarkHelper.GetImageIcon(signer, true), null)
                },
                signerText
            };

            addManifestElements(manifestData, height, 0);
        }

        /// <summary>
        /// The text is split into three sections so that the literal "QR code" is bold between the
        /// two localized parts.
        /// </summary>
        private void addVerificationDescription()
        {
            var height = 0.54;
            var text = new PdfMarkText
            {
                RelativeContainer = new PadesVisualRectangle
                {
                    Height = height,
                    Top = manifestVerticalOffset,
                    Right = 0,
                    Left = 0
                },
                Texts = [
                    new PdfTextSection() {
                            Style = PdfTextStyle.Normal,
                            FontSize = NormalFontSize,
                            Text = printerFriendlyLocalizer["signing-tag-desc-part-1"]
                        },
                    new PdfTextSection() {
                            Style = PdfTextStyle.Bold,
                            FontSize = NormalFontSize,
                            Text = $"QR code"
                        },
                    new PdfTextSection() {
                            Style = PdfTextStyle.Normal,
                            FontSize = NormalFontSize,
                            Text = printerFriendlyLocalizer["signing-tag-desc-part-2"]
                        }
                    ]
            };

            addManifestElement(text, height, 0);
        }

        private void addVerificationLink(Uri validationLink)
        {
            // Height is left unset here and filled in after measuring. The second section, a line
            // break and a transparent dot, makes the measured text run one line past the link,
            // reserving an empty line below it.
            var paragraph = new PdfMarkText
            {
                RelativeContainer = new PadesVisualRectangle
                {
                    Top = manifestVerticalOffset,
                    Right = 0,
                    Left = 0
                },
                Texts = [
                    new PdfTextSection() {
                            Style = PdfTextStyle.Link,
                            FontSize = 9,
                            Text = validationLink.AbsoluteUri
                        },
                    new PdfTextSection() {
                        Color = Color.Transparent,
                            Style = PdfTextStyle.Normal,
                            FontSize = 9,
                            Text = "\n."
                        }
                ]
            };

            // The paragraph is measured inside the current mark's container on the template page.
            // The line count times LineHeight gives the height; for example, 2 lines give 1.48 cm.
            var requiredArea = this.pdfMarker.ComputeRequiredArea(this.pdfContext, this.manifestMark, paragraph);

            var height = requiredArea.Lines * LineHeight;

            //check if the page has enough area to accommodate the text in its current size, if not we need to add new lines
            paragraph.RelativeContainer.Height = height;

            addManifestElement(paragraph, height, 0);
        }

        /* Updaters for generation state */
        private void addManifestElement(PdfMarkElement element, double elementsHeight, double paddingBottom)
        {
            // Wraps a single element so that every placement goes through the same offset update.
            addManifestElements(new[] { element }, elementsHeight, paddingBottom);
        }

        private void addManifestElements(IEnumerable<PdfMarkElement> elements, double elementsHeight, double paddingBottom)
        {
            // Callers set their elements' Top from the offset before this increment, so elements
            // must be built before this call. The elements go into the current manifestMark, which
            // createSigningTagsDocument must already have created.
            this.manifestVerticalOffset += elementsHeight + paddingBottom;
            this.manifestMark.Elements.AddRange(elements);
        }

        /* Misc contents title - value */
        private string getDescription(SignerModel signer)
        {
            // Builds text shaped as "[IdentifierName identifier | ]Name[ - Company
            // (CompanyIdentifierName companyIdentifier)][ on date]".
            var sb = new StringBuilder();

            // Owner information is hidden only when the signer has a company identifier and the
            // setting is on. The text then starts with the company part, without the " - "
            // separator. If CompanyName is empty in that case, only the date part, or nothing,
            // remains.
            var omitCompanyOwnerInformation = !string.IsNullOrEmpty(signer.CompanyIdentifier)
                && this.visualRepresentationSettings.OmitCompanyOwnerInformation;

            // The handler for the signer's identifier type supplies the labels and the formatting
            // for the identifier, the company identifier and the date.
            var identifierType = identifierHandlerProvider.GetHandlerOfType(signer.IdentifierType);

            if (!omitCompanyOwnerInformation)
            {
                // The identifier prefix appears only when the setting allows it and the identifier
                // is not null.
                if (this.visualRepresentationSettings.ShowSignerIdentifier && signer.Identifier != null)
                {
                    sb.AppendFormat("{0} {1} | ", identifierType.Name, identifierType.Format(signer.Identifier, true));
                }
                // A SignerDto goes through SocialNameFormatter.GetDisplayName, which prefers a
                // non-blank social name; any other SignerModel uses SubjectName.
                sb.Append((signer as SignerDto) is SignerDto sd1 ? socialNameFormatter.GetDisplayName(sd1) : signer.SubjectName);
            }

            // The company part is added only when both the company name and the company identifier
            // are non-empty.
            if (!string.IsNullOrEmpty(signer.CompanyName) && !string.IsNullOrEmpty(signer.CompanyIdentifier))
            {
                if (!omitCompanyOwnerInformation)
                {
                    sb.Append(" - ");
                }

                sb.Append($"{signer.CompanyName} ({identifierType.CompanyIdentifierName} {identifierType.FormatCompanyIdentifier(signer.CompanyIdentifier)})");
            }

            // Without a signing time there is no date suffix. Otherwise the handler formats the
            // date, which is joined to the text by the localized "on".
            if (signer.SigningTime != null)
            {
                var signingTime = identifierType.FormatDate(signer.SigningTime.Value);

                sb.AppendFormat(" {0} {1}", printerFriendlyLocalizer["on"], signingTime);
            }

            return sb.ToString();
        }
    }
}
