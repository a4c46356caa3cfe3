/*
 * Provides the shared machinery for PDF generators built on iTextSharp, which concrete subclasses
 * extend with their own document layouts. StartDocumentGeneration opens an A4 document that writes
 * into a caller stream, and the header step then adds either a logo table or a background image
 * with the subclass header. The remaining helpers supply fonts, paragraphs, lists, separators,
 * cover sheets, image pages and in-memory sub-documents merged through PdfCopy.
 * GenerateDossierAsync builds on all of these to list SHA-256 hashes of holder files, biometric
 * images and the video identification report, then closes the document.
 */
extern alias iTextSharpLGPLv2Core;
using static iTextSharp.text.pdf.DocumentExtensions;
using static iTextSharp.text.pdf.ListItemExtensions;
using static iTextSharp.text.pdf.MultiColumnTextExtensions;
using static iTextSharp.text.pdf.ParagraphExtensions;
using static iTextSharp.text.pdf.PdfCopyExtensions;
using static iTextSharp.text.pdf.PdfPCellExtensions;
using static iTextSharp.text.pdf.PdfPTableExtensions;
using iTextSharpLGPLv2Core::iTextSharp.text;
using iTextSharpLGPLv2Core::iTextSharp.text.pdf;
using iTextSharpLGPLv2Core::iTextSharp.text.pdf.draw;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.SerproClient.Api.CnpjEnterpriseV2;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Image = iTextSharpLGPLv2Core::iTextSharp.text.Image;
using Rectangle = iTextSharpLGPLv2Core::iTextSharp.text.Rectangle;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentGeneration
{
	/// <summary>
	/// Keeps every dependency in a field; subclasses provide the concrete layouts through the
	/// abstract members and may override the fonts and sizes below.
	/// </summary>
	public abstract class BaseDocumentGenerator(
		ICustomizableAssetLoader customizableAssetLoader,
		IStringLocalizer<BaseDocumentGenerator> localizer,
		HolderFileTypeService holderFileTypeService,
		ILogger<BaseDocumentGenerator> logger,
		HolderRepository holderRepository,
		BlobStorage blobStorage,
		IOptions<AppGeneralConfig> appConfig) : IDocumentGenerator
	{
		/// <summary>
		/// Only the protected fields are reachable by subclasses; the private ones serve the logo
		/// header, the dossier and the configuration switch in this class.
		/// </summary>
		protected readonly ICustomizableAssetLoader CustomizableAssetLoader = customizableAssetLoader;
		protected readonly IStringLocalizer<BaseDocumentGenerator> Localizer = localizer;
		protected readonly HolderFileTypeService HolderFileTypeService = holderFileTypeService;
		private readonly ILogger<BaseDocumentGenerator> logger = logger;
		private readonly HolderRepository holderRepository = holderRepository;
		private readonly BlobStorage blobStorage = blobStorage;
		private readonly IOptions<AppGeneralConfig> appConfig = appConfig;

		#region Abstract methods
		/// <summary>
		/// Each generator writes its PDF into the stream passed in; StartDocumentGeneration leaves
		/// that stream open when the document closes.
		/// </summary>
		public abstract Task GenerateAgreementPreviewAsync(Order order, Stream stream);
		public abstract Task GenerateAuditTrailAsync(Order order, AuditTrailModel trail, IDictionary<int, EventData> eventDatas, Stream outStream);
		public abstract Task GenerateValidationAgreementAsync(Order order, Stream stream, PKCertificate? sealCert = null);
		public abstract void FillAgreementBlanks(string publicKeyHash, CryptoDeviceInfo? cryptoDeviceInfo, Stream streamIn, Stream streamOut);
		public abstract Task GenerateRevocationRequestLetterAsync(Order order, Stream stream);
		public abstract Task GenerateAgentRevocationLetterAsync(Order order, Stream stream, StartAgentRevocationRequest request);
		public abstract Task GenerateValidationAgreementUnsignedAsync(Order order, Stream stream, string publicKeyHash, CryptoDeviceInfo? cryptoDeviceInfo);
		#endregion

		#region Abstract protected methods
		/// <summary>
		/// GetHeader is called both for the background layout and inside the middle cell of the
		/// logo table, where each element is realigned left with no indentation as a Paragraph.
		/// </summary>
		protected abstract IElement[] GetHeader(Order order);
		protected abstract void AppendOrderInfo(Order order, MultiColumnText multiColumnText);
		protected abstract Paragraph GetTermParagraph(string? initialChunkText = null, Font? initialChunkFont = null, int spaceBefore = 0);
		#endregion

		#region TextStyle definitions
		/// <summary>
		/// Each font property builds a new Font on every read, so a caller changing one instance
		/// does not affect later uses.
		/// </summary>
		protected virtual Font HeaderRegularFont => new Font(Font.HELVETICA, 7, Font.NORMAL);
		protected virtual Font HeaderBoldFont => new Font(Font.HELVETICA, 7, Font.BOLD);
		protected virtual Font HeaderLinkFont =>  new Font(Font.HELVETICA, 7, Font.BOLD | Font.UNDERLINE) { Color = BaseColor.Blue };
		protected virtual Font BodyRegularFont => new Font(Font.HELVETICA, 7, Font.NORMAL);
		protected virtual Font BodyBoldFont => new Font(Font.HELVETICA, 7, Font.BOLD);
		protected virtual Font BodyItalicFont => new Font(Font.HELVETICA, 7, Font.ITALIC);
		protected virtual Font HeadingFont => new Font(Font.HELVETICA, 10, Font.BOLD);
		protected virtual Font DocumentCoverSheetFont => new Font(Font.HELVETICA, 42, Font.BOLD);
		protected virtual Font BodyLinkFont => new Font(Font.HELVETICA, 7, Font.BOLD | Font.UNDERLINE) { Color = BaseColor.Blue };
		protected virtual Font AgreementBlanksFont => new Font(Font.HELVETICA, 8, Font.NORMAL);
		protected virtual Font IssueKeyFont => new Font(Font.HELVETICA, 16, Font.BOLD);

		/// <summary>
		/// Leading in points, used by GetParagraph when no leading is given and by the key
		/// paragraph in GetKeyTable.
		/// </summary>
		protected virtual int DefaultParagraphLeading => 12;
		protected virtual int SpaceBeforeClausule => 4;
		/// <summary>
		/// Asset name looked up by GetBackgroundImageAsync through the customizable asset loader.
		/// </summary>
		protected virtual string BackgroundImageAssetName => "pdf-background";
		#endregion

		protected virtual string DossierDocumentsTitle => "3. Documentos do titular";
		protected virtual string DossierTitle => "Dossiê do titular de certificado";

		/// <summary>
		/// Subclasses that implement GenerateAuditTrailAsync override this to report support.
		/// </summary>
		public virtual bool AuditTrailSupported { get => false; }

		/// <summary>
		/// Margins are in points on an A4 page. CloseStream is false so closing the document
		/// finishes the PDF without closing the caller's stream; ConcatNewPdf relies on this to
		/// seek its buffer after Close. Callers must close the returned document to complete the
		/// output.
		/// </summary>
		protected Document StartDocumentGeneration(Stream stream, float marginLeft = 40, float marginRight = 40, float marginTop = 30, float marginBottom = 30)
		{
			var doc = new Document(PageSize.A4, marginLeft, marginRight, marginTop, marginBottom);
			doc.AddCreationDate();

			var pdfWriter = PdfWriter.GetInstance(doc, stream);
			pdfWriter.CloseStream = false;
			doc.Open();

			return doc;
		}

		/// <summary>
		/// The header is appended right after the document is opened, so it lands at the top of the
		/// first page.
		/// </summary>
		protected async Task<Document> StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(Order order, Stream stream)
		{
			var doc = StartDocumentGeneration(stream);
			await this.fillDocumentHeaderAsync(doc, order);
			return doc;
		}

		private async Task fillDocumentHeaderAsync(Document document, Order order)
		{
			// The configuration flag chooses between the three-column logo table and the
			// background image followed by the subclass header.
			if (appConfig.Value.UseAuthorityLogosOnDocumentGeneration)
			{
				var (arImageContent, acImageContent) = await this.getAuthorityLogosAsync(order);
				document.Append(this.getHeaderWithLogos(arImageContent, acImageContent, order));
			}
			else
			{
				document.Append(await GetBackgroundImageAsync());
				document.Append(GetHeader(order));
			}
		}

		/// <summary>
		/// Either stream can be null when the matching authority has no logo id; the header table
		/// then leaves that cell empty.
		/// </summary>
		private async Task<(Stream? arLogoContent, Stream? acLogoContent)> getAuthorityLogosAsync(Order order)
		{
			var arLogoContent = await this.getAuthorityLogoStreamAsync(order, BlobStorageFolders.RegistationAuthorityLogos);
			var acLogoContent = await this.getAuthorityLogoStreamAsync(order, BlobStorageFolders.CertificationAuthorityLogos);
			return (arLogoContent, acLogoContent);
		}

		/// <summary>
		/// The folder chooses which logo id to read, the certification authority one or the
		/// registration authority one; any other folder, or a missing id, yields null.
		/// </summary>
		private async Task<Stream?> getAuthorityLogoStreamAsync(Order order, BlobStorageFolders folder)
		{
			Stream? result = null;
			Guid? storageId = null;
			if (folder == BlobStorageFolders.CertificationAuthorityLogos)
			{
				storageId = order.RegistrationAuthority.CertificationAuthority.LogoStorageId;
			}
			else if (folder == BlobStorageFolders.RegistationAuthorityLogos)
			{
				storageId = order.RegistrationAuthority.LogoStorageId;
			}
			if (storageId.HasValue)
			{
				result = await blobStorage.OpenReadAsync(folder, storageId.Value.ToString());
			}
			return result;
		}

		/// <summary>
		/// Builds a full-width table in column widths 30/40/30: registration authority logo on the
		/// left, order information in the middle, certification authority logo on the right, all
		/// cells 40 points high.
		/// </summary>
		private PdfPTable getHeaderWithLogos(Stream? arImageContent, Stream? acImageContent, Order order)
		{
			var headerHeight = 40;

			var headerTable = new PdfPTable(3)
			{
				WidthPercentage = 100f
			};
			headerTable.SetWidths(new[] { 30f, 40f, 30f });

			var headerLogoImg = getHeaderLogo(arImageContent, headerHeight);
			appendLogoCell(headerTable, headerLogoImg, headerHeight,0);

			appendOrderInfoCell(headerTable, headerHeight, order);

			var acLogoHeaderImg = getHeaderLogo(acImageContent, headerHeight);
			appendLogoCell(headerTable, acLogoHeaderImg, headerHeight, 2);

			return headerTable;
		}

		/// <summary>
		/// ScaleToFit keeps the aspect ratio within 154 by 40 points; a 300x100 image scales by
		/// min(154/300, 40/100) = 0.4 to 120x40.
		/// </summary>
		private Image? getHeaderLogo(Stream? imageContent, float headerHeight)
		{
			if (imageContent == null)
			{
				return null;
			}

			var image = Image.GetInstance(imageContent);
			image.ScaleToFit(154, headerHeight);
			image.Alignment = Element.ALIGN_CENTER;
			return image;
		}

		/// <summary>
		/// A cell is added even without an image so the table always gets its three cells and the
		/// order info stays in the middle column. Callers pass 0 and 2, the iText left and right
		/// alignments, which replace the center alignment set in getHeaderLogo.
		/// </summary>
		private void appendLogoCell(PdfPTable headerTable, Image? image, float headerHeight, int elementAlignment)
		{
			var cell = new PdfPCell();
			cell.Border = 0;
			cell.HorizontalAlignment = Element.ALIGN_CENTER;
			cell.VerticalAlignment = Element.ALIGN_MIDDLE;
			cell.FixedHeight = headerHeight;

			if (image != null)
			{
				image.Alignment = elementAlignment;
				cell.AddElement(image);
			}

			headerTable.AddCell(cell);
		}

		/// <summary>
		/// Holds the subclass header elements, vertically centered inside the same 40-point fixed
		/// height as the logo cells.
		/// </summary>
		private void appendOrderInfoCell(PdfPTable headerTable, float headerHeight, Order order)
		{
			var orderInfoCell = new PdfPCell();
			orderInfoCell.Border = 0;
			orderInfoCell.VerticalAlignment = Element.ALIGN_MIDDLE;
			orderInfoCell.FixedHeight = headerHeight;

			foreach (var orderInfoElement in GetHeader(order))
			{
				(orderInfoElement as Paragraph).Alignment = Element.ALIGN_LEFT;
				(orderInfoElement as Paragraph).IndentationLeft = 0;
				orderInfoCell.AddElement(orderInfoElement);
			}

			headerTable.AddCell(orderInfoCell);
		}

		/// <summary>
		/// The second value returned by the asset loader is ignored. The image is pinned at the
		/// bottom-left corner and stretched to the full A4 size, whatever its own aspect ratio.
		/// </summary>
		protected async Task<IElement> GetBackgroundImageAsync()
		{
			var (bytes, _) = await CustomizableAssetLoader.GetAssetAsync(BackgroundImageAssetName);
			var backgroundImg = Image.GetInstance(bytes);
			backgroundImg.SetAbsolutePosition(0, 0);
			backgroundImg.ScaleAbsolute(PageSize.A4.Width, PageSize.A4.Height);
			return backgroundImg;
		}

		/// <summary>
		/// Builds a separate PDF in memory with the default page settings, lets the callback fill
		/// it, then appends its pages to pdfCopy. Close must come before the seek and Concat so the
		/// buffer holds a complete PDF, and the buffer stays readable because the writer does not
		/// close it.
		/// </summary>
		protected void ConcatNewPdf(PdfCopy pdfCopy, Action<Document> genAction)
		{
			using (var buffer = new MemoryStream())
			{
				var newDoc = StartDocumentGeneration(buffer);
				genAction.Invoke(newDoc);

				newDoc.Close();

				// Reset the buffer to copy its contents to the final output stream.
				buffer.Seek(0, SeekOrigin.Begin);
				pdfCopy.Concat(buffer);
			}
		}

		/// <summary>
		/// Async form of ConcatNewPdf; the generator is awaited before the document is closed, so
		/// all content is written first.
		/// </summary>
		protected async Task ConcatNewPdfAsync(PdfCopy pdfCopy, Func<Document, Task> genActionAsync)
		{
			using (var buffer = new MemoryStream())
			{
				var newDoc = StartDocumentGeneration(buffer);
				await genActionAsync.Invoke(newDoc);

				newDoc.Close();

				// Reset the buffer to copy its contents to the final output stream.
				buffer.Seek(0, SeekOrigin.Begin);
				pdfCopy.Concat(buffer);
			}
		}

		/// <summary>
		/// The page size is set before NewPage so the new page takes the image size; an 800x600
		/// image yields an 800x600 point page with the image at its origin.
		/// </summary>
		protected void AppendImage(Document doc, byte[] fileBytes)
		{
			var image = Image.GetInstance(fileBytes);
			image.SetAbsolutePosition(0, 0);
			doc.SetPageSize(new Rectangle(image.Width, image.Height));
			doc.NewPage();
			doc.Add(image);
		}

		/// <summary>
		/// The page is 50 points taller than the image to fit a caption row above it. Margins are
		/// set to zero so the table spans the full width, and they stay zero for any later page of
		/// this document.
		/// </summary>
		protected void AppendBiometryImage(Document doc, BodyPartData bodyPart)
		{
			var image = Image.GetInstance(bodyPart.Img!);
			image.SetAbsolutePosition(0, 0);
			doc.SetPageSize(new Rectangle(image.Width, image.Height + 50));
			doc.SetMargins(0f, 0f, 0f, 0f);
			doc.NewPage();

			var imageInfoTable = new PdfPTable(1)
			{
				WidthPercentage = 100f,
				SpacingBefore = 0
			};

			// Caption text comes from the localizer key built from the body part, for example
			// BodyPartTypes.<part>; the 50-point row plus the image row match the page height.
			imageInfoTable.AddCell(new PdfPCell(GetParagraph(this.Localizer[$"BodyPartTypes.{bodyPart.BodyPart}"], HeadingFont))
			{
				FixedHeight = 50,
				HorizontalAlignment = Element.ALIGN_CENTER,
				VerticalAlignment = Element.ALIGN_MIDDLE,
				Border = 0
			});

			imageInfoTable.AddCell(new PdfPCell(image)
			{
				FixedHeight = image.Height,
				Border = 0
			});

			doc.Add(imageInfoTable);
		}

		/// <summary>
		/// Falls back to the regular body font when none is given.
		/// </summary>
		protected Chunk GetChunk(string text, Font? font = null)
		{
			return new Chunk(text, font ?? BodyRegularFont);
		}

		/// <summary>
		/// With no text the paragraph is returned empty, so callers can add chunks later; leading
		/// falls back to DefaultParagraphLeading.
		/// </summary>
		protected Paragraph GetParagraph(string? initialChunkText = null, Font? initialChunkFont = null, int spaceBefore = 0, int? leading = null)
		{
			var paraphLeading = leading == null ? DefaultParagraphLeading : leading.Value;
			var initialChunk = new Paragraph
			{
				Leading = paraphLeading,
				SpacingBefore = spaceBefore,
			};
			if (initialChunkText != null)
			{
				initialChunk.Add(GetChunk(initialChunkText, initialChunkFont));
			}
			return initialChunk;
		}

		/// <summary>
		/// Yields a top rule with 7 points before it, the uppercased centered heading, and a bottom
		/// rule with 5 points after it.
		/// </summary>
		protected IElement[] GetTitleWithSeparators(string text)
		{
			IElement[] elements = [
				this.GetLineSeparator(spaceBefore: 7),
				GetParagraph(text.ToUpper(), this.HeadingFont).Center(),
				this.GetLineSeparator(spaceAfter: 5)
			];

			return elements;
		}

		/// <summary>
		/// A black rule across 100 percent of the width; the leading of 4 keeps the paragraph
		/// holding the line short.
		/// </summary>
		protected Paragraph GetLineSeparator(float lineWidth = 1, float spaceBefore = 0, float spaceAfter = 0)
		{
			return new Paragraph(new Chunk(new LineSeparator(lineWidth, 100, new BaseColor(0, 0, 0), PdfContentByte.ALIGN_LEFT, 0)))
			{
				SpacingBefore = spaceBefore,
				SpacingAfter = spaceAfter,
				Leading = 4
			};
		}

		/// <summary>
		/// Numbered and lettered list with a 10-point symbol indent; Lowercase makes the items run
		/// a, b, c.
		/// </summary>
		protected IElement GetPdfList(List<ListItem> elements, float identLeft = 0)
		{
			var list = new List(true, true, 10f)
			{
				Lowercase = true,
				IndentationLeft = identLeft
			};

			foreach (var element in elements)
			{
				list.Add(element);
			}

			return list;
		}

		/// <summary>
		/// Lowercase roman numeral list with a 10-point symbol indent.
		/// </summary>
		protected IElement GetRomanList(List<ListItem> elements, float identLeft = 0)
		{
		    var list = new RomanList(true, 10)
			{
				IndentationLeft = identLeft
			};

			foreach (var element in elements)
			{
				list.Add(element);
			}

			return list;
		}

		/// <summary>
		/// Starts a new page with a 42-point title set 200 points down and centered. The label is
		/// the holder file type name for the count when typeIsHolderFileType is true, otherwise the
		/// localizer plural of type for that count.
		/// </summary>
		protected void AppendCoverSheet(Document doc, int fileCount, string type, bool typeIsHolderFileType = true)
		{
			doc.AddNewPage()
			   .Append(
					this.GetParagraph("\n"),
					this.GetParagraph(
						typeIsHolderFileType ?
							this.HolderFileTypeService.GetName(type, fileCount) :
							Localizer.Plural(fileCount, type),
						DocumentCoverSheetFont).WithSpacingBefore(200).WithLeading(42).Center());
		}

		#region IDocumentGenerator unimplemented methods
		/// <summary>
		/// Throws NotSupportedException unless a generator overrides it.
		/// </summary>
		public virtual void GenerateQueryCnpjEnterprise(Order order, CnpjEnterpriseV2Result result, Stream stream)
		{
			throw new NotSupportedException();
		}
		#endregion

		/// <summary>
		/// Three columns in relative widths 20:30:50: the label, the key inside a 3-point red box,
		/// and an empty cell whose ArrowCellEvent draws an arrow pointing back at the key.
		/// </summary>
		protected PdfPTable GetKeyTable(string label, string key)
		{
			var table = (new PdfPTable(new[] { 20.0F, 30.0F, 50.0F }) { HorizontalAlignment = Element.ALIGN_LEFT })
						 .Append(
							 (new PdfPCell()
							 {
								 Border = 0,
								 HorizontalAlignment = Element.ALIGN_LEFT,
								 VerticalAlignment = Element.ALIGN_MIDDLE,
								 PaddingLeft = 0f
							 }).Append(GetChunk(label)),
							 (new PdfPCell()
							 {
								 Border = Rectangle.BOX,
								 BorderColor = BaseColor.Red,
								 BorderWidth = 3f,
								 HorizontalAlignment = Element.ALIGN_CENTER,
								 VerticalAlignment = Element.ALIGN_MIDDLE,
								 PaddingTop = 8f,
								 PaddingBottom = 8f
							 }).Append(new Paragraph(key, IssueKeyFont)
							 {
								 SpacingBefore = 0,
								 Alignment = Element.ALIGN_CENTER,
								 Leading = DefaultParagraphLeading
							 }),
							 new PdfPCell()
							 {
								 Border = 0,
								 CellEvent = new ArrowCellEvent()
							 }
						 );

			return table;
		}

		/// <summary>
		/// Writes the header, dossier title and order info, then one section per holder file type
		/// with a hash for each file, followed by biometric image hashes for Brazil orders and the
		/// video report hash. Closing the document finishes the PDF while outStream stays open.
		/// </summary>
		public async Task GenerateDossierAsync(
			Order order,
			Stream outStream,
			List<HolderFile>? recentlyUploadedHolderFiles = null)
		{
			var doc = (await this.StartDocumentGenerationWithBackgroundAndHeaderInfoAsync(order, outStream))
				.Then(d =>
				{
					this.appendDossierInfo(d, order);
				});

			// allFiles is the same list the repository returned, so AddRange extends that list in
			// place.
			var holderFiles = await this.holderRepository.SelectFilesByHolderIdAsync(order.HolderId);
			var allFiles = holderFiles;

			if (recentlyUploadedHolderFiles != null)
			{
				allFiles.AddRange(recentlyUploadedHolderFiles);
			}

			var groupedFiles = allFiles
				.GroupBy(h => h.Type);
			// With a holder type, required types come first and then by key; required A and C with
			// optional B give A, C, B.
			if (order.HolderType != null)
			{
				groupedFiles = groupedFiles
					.OrderBy(h => (!order.HolderType.RequiredDocumentTypes.Contains(h.Key)) ? 1 : 0)
					.ThenBy(h => h.Key);
			}

			// The documents heading appears only when at least one file group exists.
			if (groupedFiles.Any())
			{
				doc.Append(GetTermParagraph(DossierDocumentsTitle, BodyBoldFont, SpaceBeforeClausule));
			}

			// One SHA-256 instance is reused for every hash; each ComputeHash call starts a fresh
			// digest.
			using var sha256 = System.Security.Cryptography.SHA256.Create();
			Stream? fileStream;
			foreach (var group in groupedFiles)
			{
				doc.Append(GetTermParagraph(this.HolderFileTypeService.GetName(group.Key, group.Count()), this.BodyBoldFont, SpaceBeforeClausule));
				foreach (var file in group)
				{
					fileStream = await this.blobStorage.OpenReadAsync(BlobStorageFolders.HolderFiles, file.Id);
					// The blob stream is disposed at the end of each loop iteration.
					using var _ = fileStream;
					var sha256Bytes = await sha256.ComputeHashAsync(fileStream);
					// BitConverter gives dash-separated uppercase hex such as AB-CD; removing
					// dashes and lowercasing yields abcd, 64 characters for SHA-256.
					var sha256Hash = BitConverter.ToString(sha256Bytes).Replace("-", "").ToLowerInvariant();
					doc.Append(
						getDossierFileData(sha256Hash, file.Subtype.HasValue ? Localizer[$"HolderFileSubtypes.{file.Subtype.Value}"] : null, file.DocumentPart.HasValue ? Localizer[$"DocumentParts.{file.DocumentPart.Value}"] : null)
					);
				}
			}

			if (order is BrazilOrder bOrder)
			{
				if (bOrder.NorletraPSBioDataBlobId != null)
				{
					// Biometric data is stored as JSON in blob storage under the order's blob id.
					var content = await this.blobStorage.GetStringAsync(BlobStorageFolders.NorletraPSBioData, (Guid)bOrder.NorletraPSBioDataBlobId);
					var biometry = JsonConvert.DeserializeObject<BiometricsData>(content);

					// The heading count includes every body part, but only parts with non-empty
					// image bytes are hashed and listed.
					doc.Append(GetTermParagraph(this.Localizer.Plural(biometry.BodyParts.Count, "Biometrics"), this.BodyBoldFont, SpaceBeforeClausule));
					foreach (var bodyPart in biometry.BodyParts.Where(bp => bp.Img != null && bp.Img.Length > 0))
					{
						var sha256Bytes = sha256.ComputeHash(bodyPart.Img);
						var sha256Hash = BitConverter.ToString(sha256Bytes).Replace("-", "").ToLowerInvariant();
						doc.Append(
							getDossierFileData(sha256Hash, this.Localizer[$"BodyPartTypes.{bodyPart.BodyPart}"])
						);
					}
				}
			}
			// The report is hashed straight from its blob stream and listed without subtype or
			// part.
			if (order.VideoIdentificationReportBlobId != null)
			{
				doc.Append(GetTermParagraph(this.Localizer["VideoIdentificationReport"], this.BodyBoldFont, SpaceBeforeClausule));
				fileStream = await this.blobStorage.OpenReadAsync(BlobStorageFolders.VideoIdentificationReports, (Guid)order.VideoIdentificationReportBlobId);
				using var _ = fileStream;
				var sha256Bytes = await sha256.ComputeHashAsync(fileStream);
				var sha256Hash = BitConverter.ToString(sha256Bytes).Replace("-", "").ToLowerInvariant();
				doc.Append(getDossierFileData(sha256Hash));
			}

			doc.Close();
		}

		/// <summary>
		/// Returns the hash line and, when a subtype is given, a subtype line with the document
		/// part in parentheses, such as Subtipo: X (Y); a document part without a subtype is not
		/// shown.
		/// </summary>
		private IElement[] getDossierFileData(string hash, string? subtype = null, string? documentPart = null)
		{
			var documentInfo = new List<IElement>
			{
				this.GetTermParagraph("Hash SHA-256: " + hash, this.BodyRegularFont, SpaceBeforeClausule)
			};

			if (!String.IsNullOrEmpty(subtype))
			{
				var tipoStr = "Subtipo: " + subtype;
				if (!String.IsNullOrEmpty(documentPart))
				{
					tipoStr += $" ({documentPart})";
				}

				documentInfo.Add(this.GetTermParagraph(tipoStr, this.BodyRegularFont, 0));
			}
			return documentInfo.ToArray();
		}

		/// <summary>
		/// Adds one column from x = 40 to page width minus 40, about 40 to 555 on A4; the 24-point
		/// gutter has no effect with a single column. The subclass then fills the column with order
		/// info.
		/// </summary>
		private Document appendDossierInfo(Document doc, Order order)
		{
			return doc
				.Append(this.GetTitleWithSeparators(this.DossierTitle))
				.Append(
					new MultiColumnText()
					.Then(c =>
					{
						c.AddRegularColumns(40,
							doc.PageSize.Width - 40,
							24,
							1);
					})
					.Then(c =>
					{
						this.AppendOrderInfo(order, c);
					})
				);
		}

		/// <summary>
		/// Draws a filled red arrow on the line canvas pointing left, its tip 10 points inside the
		/// cell at mid-height. From the tip (x, m) it goes to (x+20, m+12), (x+20, m+5), (x+70,
		/// m+5), (x+70, m-5), (x+20, m-5), (x+20, m-12) and back, giving a head 24 points tall and
		/// a shaft 10 points thick.
		/// </summary>
		protected class ArrowCellEvent : IPdfPCellEvent
		{
			public void CellLayout(PdfPCell cell, Rectangle position, PdfContentByte[] canvases)
			{
				var canvas = canvases[PdfPTable.LINECANVAS];
				float xL = position.Left + 10;
				float yL = position.Bottom + position.Top;
				yL /= 2;
				canvas.MoveTo(xL, yL);
				xL += 20;
				yL += 12;
				canvas.LineTo(xL, yL);
				yL -= 7;
				canvas.LineTo(xL, yL);
				xL += 50;
				canvas.LineTo(xL, yL);
				yL -= 10;
				canvas.LineTo(xL, yL);
				xL -= 50;
				canvas.LineTo(xL, yL);
				yL -= 7;
				canvas.LineTo(xL, yL);
				xL -= 20;
				yL += 12;
				canvas.LineTo(xL, yL);
				canvas.SetColorFill(BaseColor.Red);
				canvas.Fill();
			}
		}
	
		/// <summary>
		/// The revocation reason as the UI language names it.
		/// </summary>
		protected string getRevocationReason(StartAgentRevocationRequest request) => Localizer[$"OrderRevocationReasons.{request.Reason}"];
}
}
