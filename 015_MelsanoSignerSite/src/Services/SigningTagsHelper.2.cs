/*
 * Builds a PDF signatures manifest (signing tag) for a signed file. It reads the signers through
 * SignatureService, then draws one landscape page per signer on top of an empty template PDF.
 * GenerateSigningTagsAsync loads the assets, sets the page counter and calls
 * createSigningTagsDocumentAsync for each signer. That method builds one PdfMark and calls the
 * add* helpers in a fixed top-to-bottom order; each helper places its elements at
 * manifestVerticalOffset and then advances it through addManifestElements. The marker, context,
 * current mark, page number and offset live in fields, so one instance must build only one
 * manifest at a time.
 */
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services;

public class SigningTagsHelper : ISigningTagsHelper
{
	private const int TitleFontSize = 13;

	private const int NormalFontSize = 9;

	private const int CodeFontSize = 10;

	/// <summary>
	/// Heights here are in centimeters, since every mark uses PadesMeasurementUnits.Centimeter;
	/// LineHeight is the step for one line of 9 pt text, and the link row multiplies it by the
	/// measured line count.
	/// </summary>
	private const double LineHeight = 0.74;

	private const double TitleHeight = 0.8;

	private const double CodeLineHeight = 0.6;

	/// <summary>
	/// Converts centimeters to PDF points, e.g. the default 14.7 cm width becomes 14.7 * 28.34 ≈
	/// 416.6 pt.
	/// </summary>
	private const double PointFactor = 28.34; // happens to be 72 (pt/inch) / 2.54 (cm/inch)

	private const string NotAvailableResource = "notAvailable";

	private readonly IResourceLoader resourceLoader;

	private readonly IStringLocalizer<PrinterFriendlyHelper> printerFriendlyLocalizer;

	private readonly ICustomizableAssetLoader customizableAssetLoader;

	private readonly SignatureService signatureService;

	private readonly IVerificationCodeFormatter verificationCodeFormatter;

	private readonly ExceptionBuilder exception;

	private readonly Services.IdentifierHandlers.IdentifierHandlerProvider identifierHandlerProvider;

	private readonly PkiMarkHelper pkiMarkHelper;

	private readonly IOptions<Configuration.AppGeneralConfig> appGeneralConfig;

	private byte[] logoImage;
	private byte[] emptySigningTagPdf;
	/// <summary>
	/// These defaults are in centimeters, and the constructor replaces all six with the
	/// SigningTagsConfig values.
	/// </summary>
	private double pageHeight = 9.8;
	private double pageWidth = 14.7;
	private double pageMarginTop = 2.3; // 2.3 centimeter
	private double pageMarginRight = 0.2; // 0.2 centimeter
	private double pageMarginBottom = 0.7; // 0.7 centimeter
	private double pageMarginLeft = 3.5; // 3.5 centimeter
	private readonly SigningTagsConfig signingTagsConfig;
	private readonly Uri siteUri;
	private readonly Uri validationUri;
	private readonly IOptions<GeneralConfig> generalConfig;
	private readonly Business.SettingService settingService;
	/// <summary>
	/// State for the manifest being built: the marker collects one mark per signer, the context is
	/// used only to measure text, and the mark, page number and offset describe the page in
	/// progress.
	/// </summary>
	private PdfMarker pdfMarker;
	private PdfContext pdfContext;
	private PdfMark manifestMark;
	private int manifestPageNumber;
	private double manifestVerticalOffset;
	public SigningTagsHelper(
		IResourceLoader resourceLoader,
		IOptions<GeneralConfig> generalConfig,
		IStringLocalizer<PrinterFriendlyHelper> printerFriendlyLocalizer,
		ICustomizableAssetLoader customizableAssetLoader,
		SignatureService signatureService,
		IVerificationCodeFormatter verificationCodeFormatter,
		ExceptionBuilder exception,
		IOptions<SigningTagsConfig> signingTagsOptions,
		Services.IdentifierHandlers.IdentifierHandlerProvider identifierHandlerProvider,
		PkiMarkHelper pkiMarkHelper, IOptions<Configuration.AppGeneralConfig> appGeneralConfig,
		Business.SettingService settingService
		)
	{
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
		// Later, links take their scheme and host from SiteUrl and only the path from the
		// validation URI.
		siteUri = new Uri(generalConfig.Value.SiteUrl);
		validationUri = this.appGeneralConfig.Value.GetDocumentValidationUri(generalConfig.Value);
		pageHeight = signingTagsConfig.PageHeight;
		pageWidth = signingTagsConfig.PageWidth;
		pageMarginTop = signingTagsConfig.PageMarginTop;
		pageMarginRight = signingTagsConfig.PageMarginRight;
		pageMarginBottom = signingTagsConfig.PageMarginBottom;
		pageMarginLeft = signingTagsConfig.PageMarginLeft;
		this.settingService = settingService;
	}

	public async Task<MemoryStream> GenerateSigningTagsAsync(MemoryStream signedFile, string mimeType, string key, Document document = null)
	{
		(logoImage, _) = await customizableAssetLoader.GetRequiredAssetAsync(("icp-brasil-line.png"));
		var verificationCode = verificationCodeFormatter.Format(key);
		// A null document means no forced CAdES, and the null-conditional reads below then pass
		// null for flow actions, signature type and security context.
		var forceCadesSignature = document?.ForceCadesSignature == true;

		// The page size is given in points, e.g. 14.7 x 9.8 cm becomes about 416.6 x 277.7 pt.
		pdfMarker = pkiMarkHelper.CreateMarker(true, false, new PdfPageTemplate
		{
			CustomPageSize = new PadesSize(pageWidth * PointFactor, pageHeight * PointFactor)
		});

		pdfMarker.AddMetadata("Author", generalConfig.Value.SiteName);

		var enableSignatureValidation = appGeneralConfig.Value.EnableSignatureValidationWhenGeneratingManifest;
		var signers = await signatureService.GetSignersAsync(signedFile, mimeType, enableSignatureValidation, document?.FlowActions, forceCadesSignature, false, document?.SignatureType, document?.SecurityContextId);
		// A null or empty signer list is rejected with an API error, because each page of the
		// manifest is built from a signer.
		if (signers == null || signers.Count < 1)
			throw exception.Api(ErrorCodes.NoSignersForSigningTags, printerFriendlyLocalizer["NoSignersForSigningTags"]);
		(emptySigningTagPdf, _) = await customizableAssetLoader.GetRequiredAssetAsync(("empty-signing-tag.pdf"));
		// This context, loaded from the template, is used by ComputeRequiredArea to measure how
		// text wraps.
		pdfContext = PdfContext.Create(emptySigningTagPdf);
		// Adding first signer on first page
		manifestPageNumber = 1;
		manifestVerticalOffset = pageMarginTop;

		// The first signer goes on the template's existing page (SinglePage, page 1). RemoveAt(0)
		// then drops that signer from the returned list, so the loop handles only the rest.
		await createSigningTagsDocumentAsync(signers.First(), verificationCode, false);
		signers.RemoveAt(0);

		// Adding next signers on new pages (if any signers left)
		foreach (var signer in signers)
		{
			manifestVerticalOffset = pageMarginTop;
			// Each remaining signer is placed with NewPage. The page number passed is the value
			// before the increment, so the second signer gets 1 and the third gets 2.
			await createSigningTagsDocumentAsync(signer, verificationCode, true);
			manifestPageNumber++;
		}

		// Marks are written over a fresh stream of the template bytes, not over signedFile, which
		// was only read to find the signers.
		return pdfMarker.WriteMarksToStream(new MemoryStream(emptySigningTagPdf));
	}

	/// <summary>
	/// Builds one page. The mark's container is the page minus the margins, and each element's Top
	/// is relative to that container, which is why the offset starts again at zero.
	/// </summary>
	private async Task createSigningTagsDocumentAsync(SignerDto signer, string validationCode, bool addNewPage)
	{
		// For example, a validation path of /validate and code ABC123 give the site host followed
		// by /validate/ABC123; the QR code encodes this link.
		var validationLink = new Uri(siteUri, validationUri.AbsolutePath + "/" + validationCode);
		manifestVerticalOffset = 0.0;
		manifestMark = new PdfMark
		{
			PageOptimization = new PadesPageOptimization
			{
				PaperSize = PaperSizes.Custom,
				CustomPaperSize = new PadesSize(pageHeight, pageWidth), // Inverted width/height to setup landscape format
				PageOrientation = PageOrientations.Landscape
			},
			MeasurementUnits = PadesMeasurementUnits.Centimeter,
			PageOption = addNewPage ? PdfMarkPageOptions.NewPage : PdfMarkPageOptions.SinglePage,
			PageOptionNumber = manifestPageNumber,
			Container = new PadesVisualRectangle
			{
				Top = pageMarginTop,
				Bottom = pageMarginBottom,
				Right = pageMarginRight,
				Left = pageMarginLeft
			}
		};

		// Call order is layout order: each helper reads the current offset and moves it down.
		addManifestHeader(validationLink, validationCode);
		addManifestParagraphBeforeSignatures(signer.IsElectronic);
		await addManifestSignerAsync(signer);
		addVerificationDescription();
		// The printed link is the validation page without the code, while the QR code carries the
		// link that includes the code.
		addVerificationLink(new Uri(siteUri, validationUri.AbsolutePath ?? ""));
		pdfMarker.AddMark(manifestMark);
	}

	/// <summary>
	/// Draws the header band: the logo on the left and the QR code on the right, both 1.9 cm
	/// squares, with three text rows between them starting 2.1 cm from the left (icon width plus a
	/// 0.2 cm gap).
	/// </summary>
	private void addManifestHeader(Uri validationLink, string validationCode)
	{
		var iconSize = 1.9;

		byte[] qrCode = null;
		using (var qrGenerator = new QRCodeGenerator())
		{
			using (var qrCodeData = qrGenerator.CreateQrCode(validationLink.AbsoluteUri, QRCodeGenerator.ECCLevel.M))
			{
				using (var qrCodeItem = new PngByteQRCode(qrCodeData))
				{
					// CodeFontSize is reused here as 10 pixels per QR module, and false leaves out
					// the quiet-zone border; ECC level M lets the code still be read with about
					// 15% of it damaged.
					qrCode = qrCodeItem.GetGraphic(CodeFontSize, false);
				}
			}
		}

		var images = new List<PdfMarkElement>
		{
			new PdfMarkImage
			{
				RelativeContainer = new PadesVisualRectangle
				{
					Height = iconSize,
					Top = manifestVerticalOffset,
					Width = iconSize,
					Left = 0
				},
				ImageContent = logoImage
			},
			new PdfMarkImage
			{
				RelativeContainer = new PadesVisualRectangle
				{
					Height = iconSize,
					Top = manifestVerticalOffset,
					Width = iconSize,
					Right = 0
				},
				ImageContent = qrCode
			}
		};

		// With offset 0 the rows sit at -0.2 (title, 0.8 high), 0.7 (label) and 1.1 (code, 0.6
		// high, ending at 1.7), all within the 1.9 cm icon height.
		var texts = new List<PdfMarkElement>
		{
			new PdfMarkText
			{
				RelativeContainer = new PadesVisualRectangle
				{
					Height = TitleHeight,
					Top = manifestVerticalOffset - 0.2,
					Right = 0,
					Left = 1.9 + 0.2
				},
				Texts = new List<PdfTextSection>
				{
					new PdfTextSection
					{
						Style = PdfTextStyle.Bold,
						FontSize = TitleFontSize,
						Text = printerFriendlyLocalizer["signatures-manifest-straight"].Value
					}
				}
			},
			new PdfMarkText
			{
				RelativeContainer = new PadesVisualRectangle
				{
					Height = LineHeight,
					Top = manifestVerticalOffset - 0.2 + TitleHeight + 0.1,
					Right = 0,
					Left = 1.9 + 0.2
				},
				Texts = new List<PdfTextSection>
				{
					new PdfTextSection
					{
						Style = PdfTextStyle.Bold,
						FontSize = NormalFontSize,
						Text = printerFriendlyLocalizer["validation-code"].Value.ToUpperInvariant()
					}
				}
			},
			new PdfMarkText
			{
				RelativeContainer = new PadesVisualRectangle
				{
					Height = CodeLineHeight,
					Top = manifestVerticalOffset - 0.2 + TitleHeight + 0.2 + 0.30,
					Right = 0,
					Left = 1.9 + 0.2
				},
				Texts = new List<PdfTextSection>
				{
					new PdfTextSection
					{
						Style = PdfTextStyle.Normal,
						FontSize = CodeFontSize,
						Text = validationCode.ToUpperInvariant()
					}
				}
			}
		};

		var headerElements = new List<PdfMarkElement>();

		headerElements.AddRange(images);
		headerElements.AddRange(texts);
		// The band moves the offset by the icon size plus 0.40 padding, e.g. from 0 to 2.3, so the
		// next row starts below the icons rather than below the text.
		addManifestElements(headerElements, iconSize, 0.40);

	}

	/// <summary>
	/// Intro line whose localized key depends on whether the signer signed electronically or
	/// digitally.
	/// </summary>
	private void addManifestParagraphBeforeSignatures(bool isElectronic)
	{
		var height = LineHeight;
		var element = new PdfMarkText
		{
			RelativeContainer = new PadesVisualRectangle
			{
				Height = height,
				Top = manifestVerticalOffset,
				Left = 0,
				Right = 0
			},
			Texts = new List<PdfTextSection>
			{
				new PdfTextSection
				{
					Style = PdfTextStyle.Normal,
					FontSize = NormalFontSize,
					Text = printerFriendlyLocalizer[isElectronic ? "document-electronically-signed-by" : "document-digitally-signed-by"]
				}
			}
		};

		// Moves the offset by one LineHeight, e.g. from 2.3 to 3.04.
		addManifestElement(element, height, 0);
	}

	private async Task addManifestSignerAsync(SignerDto signer)
	{
		// A fixed height, unlike the measured link row: the offset moves by exactly 1.258, e.g.
		// from 3.04 to 4.298, whatever the description's length.
		var height = 1.258;
		var element = new PdfMarkText
		{
			RelativeContainer = new PadesVisualRectangle
			{
				Height = height,
				Top = manifestVerticalOffset,
				Left = TitleHeight,
				Right = 0
			},
			Texts = new List<PdfTextSection>
			{
				new PdfTextSection
				{
					Style = PdfTextStyle.Normal,
					FontSize = NormalFontSize,
					Text = await getDescriptionAsync(signer)
				}
			}
		};

		// Add Manifest Image and Text
		var elements = new List<PdfMarkElement>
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
			element
		};
		addManifestElements(elements, height, 0);
	}

	private void addVerificationDescription()
	{
		// A 0.54 cm step, e.g. from 4.298 to 4.838; the sentence is localized text around a fixed
		// bold "QR code" phrase.
		var height = 0.54;
		var element = new PdfMarkText
		{
			RelativeContainer = new PadesVisualRectangle
			{
				Height = height,
				Top = manifestVerticalOffset,
				Right = 0,
				Left = 0
			},
			Texts = new List<PdfTextSection>
			{
				new PdfTextSection
				{
					Style = PdfTextStyle.Normal,
					FontSize = NormalFontSize,
					Text = printerFriendlyLocalizer["signing-tag-desc-part-1"]
				},
				new PdfTextSection
				{
					Style = PdfTextStyle.Bold,
					FontSize = NormalFontSize,
					Text = "QR code"
				},
				new PdfTextSection
				{
					Style = PdfTextStyle.Normal,
					FontSize = NormalFontSize,
					Text = printerFriendlyLocalizer["signing-tag-desc-part-2"]
				}
			}
		};

		addManifestElement(element, height, 0);
	}

	private void addVerificationLink(Uri validationLink)
	{
		var element = new PdfMarkText
		{
			RelativeContainer = new PadesVisualRectangle
			{
				Top = manifestVerticalOffset,
				Right = 0,
				Left = 0
			},
			Texts = new List<PdfTextSection>
			{
				new PdfTextSection
				{
					Style = PdfTextStyle.Underline,
					FontSize = NormalFontSize,
					Text = validationLink.AbsoluteUri
				},
				// we add a invisible dot below in order to provide space for elements under text with signature link
				new PdfTextSection
				{
					Color = Color.Transparent,
					Style = PdfTextStyle.Normal,
					FontSize = NormalFontSize,
					Text = "\n."
				}
			}
		};

		// The height is measured, not fixed. The marker reports how many lines the element wraps
		// to in this mark, and each line counts as LineHeight, so 2 lines give 1.48 cm. The height
		// is set before the element is added so the offset advances by the true amount.
		var area = pdfMarker.ComputeRequiredArea(pdfContext, manifestMark, element);
		var height = area.Lines * LineHeight;
		element.RelativeContainer.Height = height;

		addManifestElement(element, height, 0);
	}

	private void addManifestElement(PdfMarkElement element, double elementsHeight, double paddingBottom) => addManifestElements(new[] { element }, elementsHeight, paddingBottom);

	/// <summary>
	/// Every placement goes through here: the offset moves by the height plus the padding, then the
	/// elements join the current mark. The height passed must match what the elements take up, or
	/// the next row overlaps them or leaves a gap.
	/// </summary>
	private void addManifestElements(IEnumerable<PdfMarkElement> elements, double elementsHeight, double paddingBottom)
	{
		manifestVerticalOffset += elementsHeight + paddingBottom;
		manifestMark.Elements.AddRange(elements);
	}

	/// <summary>
	/// Builds the signer text in the order identifier, subject name, company, signing time, and
	/// skips each part whose data is missing.
	/// </summary>
	private async Task<string> getDescriptionAsync(SignerModel signer)
	{
		var text = new System.Text.StringBuilder();
		var visualRepresentationSettings = await settingService.GetVisualRepresentationSettingsAsync();
		// Owner details are hidden only when the signer has a company identifier and the visual
		// setting asks to omit them; the text then starts with the company.
		var omitCompanyOwnerInformation = !string.IsNullOrEmpty(signer.CompanyIdentifier) && visualRepresentationSettings.OmitCompanyOwnerInformation;

		// The handler picked by identifier type formats the personal identifier, the company
		// identifier and the date, so all three follow one scheme.
		var handler = identifierHandlerProvider.GetHandlerOfType(signer.IdentifierType);
		if (!omitCompanyOwnerInformation)
		{

			if (signer.Identifier != null)
				text.AppendFormat("{0} {1} | ", handler.Name, handler.Format(signer.Identifier)); //CPF 123.456.789-01 | 
			text.Append(signer.SubjectName);
		}

		if (!string.IsNullOrEmpty(signer.CompanyName) && !string.IsNullOrEmpty(signer.CompanyIdentifier))
		{
			// The " - " separator is written only when the owner part came before it.
			if (!omitCompanyOwnerInformation)
				text.Append(" - ");
			text.Append($"{signer.CompanyName} ({handler.CompanyIdentifierName} {handler.FormatCompanyIdentifier(signer.CompanyIdentifier)})");
		}

		// With no signing time, no date suffix is added.
		if (signer.SigningTime != null)
		{
			var dateString = handler.FormatDate(signer.SigningTime.Value);
			text.AppendFormat(" {0} {1}", printerFriendlyLocalizer["on"], dateString);// em 31/10/2018 às 23:59:59, 
		}

		return text.ToString();
	}
}
