/*
 * Renders an Acertpix facematch result as a PDF. The stored JSON validation data is deserialized,
 * and a summary page is built with the base class helpers: background, header, order info, then
 * the facematch fields. That page is copied into the output through PdfCopy, and the base class
 * appends the document images afterwards. Any failure is logged with the order id and rethrown.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Site.Services;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report;

public class AcertpixFacematchReportGenerator : DocumentValidationReportGenerator
{
	/// <summary>
	/// The logger uses the AcertpixReportGenerator category rather than this class's own, and the
	/// same instance is passed to the base class.
	/// </summary>
	private ILogger<AcertpixReportGenerator> Logger { get; }

	public AcertpixFacematchReportGenerator(ICustomizableAssetLoader customizableAssetLoader, IOptions<GeneralConfig> generalConfig, IStringLocalizer<ModelConverter> localizer,
		ILogger<AcertpixReportGenerator> logger, BlobStorage blobStorage, AppDbContext dbContext)
		: base(customizableAssetLoader, generalConfig, localizer, logger, blobStorage, dbContext)
	{
		Logger = logger;
	}

	protected override string ReportLogoName => "acertpix-logo.png";

	protected override string ReportTitle => "Relatório Facematch - Acertpix";

	public DocumentValidationTypes Type => DocumentValidationTypes.AcertpixFacematch; 

	public async Task GenerateReportAsync(
		Stream outStream,
		Entities.DocumentValidation documentValidation,
		string validationData)
	{
		// Data without an analysis id is rejected before any PDF output is opened.
		var facematchData = JsonConvert.DeserializeObject<BiometriaResponseDTO>(validationData);

		if (!facematchData.AnaliseId.HasValue)
		{
			throw new InvalidOperationException("ID da análise não encontrado nos dados de validação");
		}

		// PdfCopy writes straight into outStream. The document must be opened before any page is
		// copied, and it is closed in the finally block even when generation fails.
		var finalDoc = new Document();
		var pdfCopy = new PdfCopy(finalDoc, outStream);
		finalDoc.Open();

		var order = documentValidation.Order;

		try
		{
			await ConcatNewPdfAsync(pdfCopy, async (doc) =>
			{
				await AppendReportBackgroundAsync(doc);
				AddHeader(doc);
				AddOrderInfo(doc, order);
				addFacematchSummary(doc, facematchData);
			});

			await AddDocumentImagesAsync(pdfCopy, documentValidation);
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Failed to generate Acertpix Facematch report for order {OrderId}: {Error}", order.Id, ex.Message);
			// The exception is rethrown after logging so the caller still sees the failure.
			throw;
		}
		finally
		{
			finalDoc.Close();
		}
	}

	private void addFacematchSummary(Document doc, BiometriaResponseDTO facematchData)
	{
		doc.Add(new Paragraph($"ID da análise: {facematchData.AnaliseId}", RegularFont) { SpacingBefore = 10f });
		doc.Add(new Paragraph($"Status: {facematchData.Status}", RegularFont));

		// Similarity is printed only when present, with two decimals. For example, 87.456 prints
		// as "87.46 %", using the current culture's decimal separator.
		if (facematchData.Similaridade.HasValue)
		{
			doc.Add(new Paragraph($"Similaridade: {facematchData.Similaridade:F2} %", RegularFont));
		}

		// A null or empty message list skips this line entirely.
		if (facematchData.Mensagens?.Count > 0)
		{
			doc.Add(new Paragraph("Mensagens: " + string.Join(", ", facematchData.Mensagens), RegularFont));
		}

		// Add space after facematch summary
		doc.Add(new Paragraph() { SpacingBefore = 20f });
	}
}
