/*
 * Renders a PDF report for a Datavalid validation from the result JSON stored for it. The report
 * pages, holding a summary and optional facial-biometry and QR code tables, are written first. The
 * stored document images are then appended through the base class. Facial approval is judged
 * against similarity thresholds read from the Serpro options. The QR code check appears in the
 * summary only for the SerproValidDocumentoscopiaTotalValid type.
 */
using Microsoft.Extensions.Localization;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Services;
using System.Text.Json;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.SerproClient.Api.PFFacialQRCodeV4;
using Melsano.SerproClient.Api.Result;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PdfPTable = iTextSharp.text.pdf.PdfPTable;
using Document = iTextSharp.text.Document;
using Paragraph = iTextSharp.text.Paragraph;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report;
using DocumentValidation = Melsano.AmpliaRegNg.Site.Entities.DocumentValidation;

public class DataValidReportGenerator : DocumentValidationReportGenerator
{
    private readonly ILogger<DataValidReportGenerator> _logger;

    public DataValidReportGenerator(
        ICustomizableAssetLoader customizableAssetLoader,
        IOptions<GeneralConfig> generalConfig,
        IStringLocalizer<ModelConverter> localizer,
        ILogger<DataValidReportGenerator> logger,
        BlobStorage blobStorage,
        AppDbContext dbContext,
        IOptions<SerproConfig> serproConfig)
        : base(customizableAssetLoader, generalConfig, localizer, logger, blobStorage, dbContext)
    {
        _logger = logger;
        _serproConfig = serproConfig;
    }
    /// <summary>
    /// Holds the similarity thresholds read by formatRetorno and analyzeBiometryResult.
    /// </summary>
    private readonly IOptions<SerproConfig> _serproConfig;

    protected override string ReportLogoName => "datavalid-logo.png";
    protected override string ReportTitle => "Relatório de Validação - Datavalid";

    public async Task GenerateReportAsync(Stream outStream, DocumentValidation documentValidation, string validationData)
    {
        // validationData must hold a serialized PFFacialQRCodeResult, because the rendering code
        // reads its members directly.
        var validationResult = JsonConvert.DeserializeObject<PFFacialQRCodeResult>(validationData);
        await generateReportAsync(outStream, documentValidation, validationResult);
    }

    private async Task generateReportAsync(Stream outStream, DocumentValidation documentValidation, PFFacialQRCodeResult response)
    {
        // The document must be open before pages are copied into it. It is closed in finally, on
        // success or failure, and any exception is logged and rethrown.
        var finalDoc = new Document();
        var pdfCopy = new iTextSharp.text.pdf.PdfCopy(finalDoc, outStream);
        finalDoc.Open();

        var order = documentValidation.Order;

        try
        {
            // Report pages first
            await ConcatNewPdfAsync(pdfCopy, async doc =>
            {
                await AppendReportBackgroundAsync(doc);
                AddHeader(doc);
                AddOrderInfo(doc, order);
                addValidationResults(doc, response, documentValidation);
            });

            // Then append the document content pages
            await AddDocumentImagesAsync(pdfCopy, documentValidation);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to generate DataValid report for order {OrderId}: {Error}", order.Id, ex.Message);
            throw;
        }
        finally
        {
            finalDoc.Close();
        }
    }

    private void addValidationResults(Document doc, PFFacialQRCodeResult response, DocumentValidation documentValidation)
    {
        addValidationSummary(doc, response, documentValidation);

        // The summary is always written, but each detail section appears only when its result
        // object is present.
        if (response.BiometriaFacial != null)
        {
            AddSection(doc, "Validação de Biometria Facial", createBiometryTable(response.BiometriaFacial));
        }

        if (response.QRCode != null)
        {
            AddSection(doc, "Validação de QR Code", createQrCodeTable(response.QRCode));
        }
    }

    private PdfPTable createBiometryTable(FaceLivenessResult biometry)
    {
        var table = CreateStyledTable(2, [1f, 1f]);
        AddTableHeaders(table, "Campo", "Valor");

        // Get data with nulls instead of defaults to show N/A for missing values
        var data = new[] {
            (FormatBoolean(biometry.Disponivel), "Disponível no Banco Governamental"),
            (biometry.Probabilidade?.ToString() ?? "N/A", "Probabilidade de Correspondência"),
            (FormatPercentage(biometry.Similaridade), "Índice de Similaridade"),
            (biometry.CodigoRetorno?.ToString() ?? formatRetorno(biometry), "Retorno")
        };

        foreach (var (row, index) in data.Select((r, i) => (r, i)))
        {
            AddDataRow(table, index % 2 == 1, row.Item2, row.Item1);
        }

        return table;
    }

    /// <summary>
    /// Suppose the minimum similarity is 0.9 and the confirmation minimum is 0.8. Then 0.95 gives
    /// Positivo, 0.85 gives Baixa similaridade, and 0.7 or a missing similarity gives Negativo.
    /// Without a confirmation minimum, any value below 0.9 gives Negativo.
    /// </summary>
    private string formatRetorno(FaceLivenessResult biometry)
    {
        if (biometry.Similaridade.HasValue && biometry.Similaridade.Value >= _serproConfig.Value.DatavalidMinSimilarity)
        {
            return "Positivo";
        }
        if (_serproConfig.Value.DatavalidMinConfirmationSimilarity.HasValue && biometry.Similaridade.HasValue
            && biometry.Similaridade.Value >= _serproConfig.Value.DatavalidMinConfirmationSimilarity.Value
            && biometry.Similaridade.Value < _serproConfig.Value.DatavalidMinSimilarity)
        {
            return "Baixa similaridade";
        }
        return "Negativo";
    }

    private PdfPTable createQrCodeTable(QRCodeResult qrCode)
    {
        var isQrCreateTable = CreateStyledTable(3, [1f, 1f, 1f]);
        AddTableHeaders(isQrCreateTable, "Campo", "Valor Decodificado", "Status de Validação");

        // A name similarity counts as validated only when it is exactly 1, and any other value,
        // including null, shows Divergência. When CodigoRetorno is null, both its value and its
        // status read Sucesso.
        var data = new[] {
            ("Nome", qrCode.NomeDecodificado, formatValidationStatus(qrCode.Nome)),
            ("Data de Nascimento", qrCode.DataNascimentoDecodificada, 
                formatValidationStatus(qrCode.DataNascimento)),
            ("Documento de Origem", qrCode.DocumentoOrigemDecodificado, 
                formatValidationStatus(qrCode.DocumentoOrigem)),
            ("Categoria", qrCode.CategoriaDecodificada, 
                formatValidationStatus(qrCode.Categoria)),
            ("Data de Validade", qrCode.DataValidadeDecodificada, 
                formatValidationStatus(qrCode.DataValidade)),
            ("Similaridade do Nome", qrCode.NomeSimilaridade?.ToString("F2") ?? "N/A", 
				qrCode.NomeSimilaridade == 1 ? "Validado" : "Divergência"),
            ("Código de Retorno", qrCode.CodigoRetorno?.ToString() ?? "Sucesso", 
					qrCode.CodigoRetorno != null ? "Erro" : "Sucesso")
        };

        foreach (var (row, index) in data.Select((r, i) => (r, i)))
        {
            AddDataRow(isQrCreateTable, index % 2 == 1, row.Item1, row.Item2, row.Item3);
        }

        return isQrCreateTable;
    }

    private void addValidationSummary(Document doc, PFFacialQRCodeResult response, DocumentValidation documentValidation)
    {
        doc.Add(new Paragraph("Resumo da Validação", SectionTitleFont)
        {
            SpacingBefore = 20f,
            SpacingAfter = 10f
        });

        var table = CreateStyledTable(2, [1f, 1f]);
        // KeepTogether stops the summary table from being split across pages.
        table.KeepTogether = true;
        AddTableHeaders(table, "Verificação", "Resultado");

        var (overall, biometry, qrCode) = determineOverallStatus(response, documentValidation);

        (string, string?)[] checks = [
            ("Biometria Facial", biometry),
            // Only include QR Code check for TotalValid validations
            .. (!string.IsNullOrEmpty(qrCode) ? new[] {("QR Code", qrCode)} : []),
            ("Resultado Geral", overall)
        ];

        foreach (var (check, index) in checks.Select((r, i) => (r, i)))
        {
            AddDataRow(table, index % 2 == 1, check.Item1, check.Item2);
        }

        doc.Add(table);
    }

    /// <summary>
    /// The checks run in order: result missing, error code, not available in the government
    /// database, then the threshold. A null Similaridade makes the lifted &gt;= comparison false,
    /// so it falls through to Reprovado.
    /// </summary>
    private (bool isApproved, string details) analyzeBiometryResult(FaceLivenessResult biometry)
    {
        if (biometry == null)
            return (false, "Não executado");

        if (biometry.CodigoRetorno != null)
            return (false, $"Erro: {biometry.CodigoRetorno}");

        if (!biometry.Disponivel)
            return (false, "Não disponível no banco governamental");

        if (biometry.Similaridade >= _serproConfig.Value.DatavalidMinSimilarity)
            return (true, $"Aprovado (similaridade: {FormatPercentage(biometry.Similaridade)})");

        return (false, $"Reprovado (similaridade: {FormatPercentage(biometry.Similaridade)}) (limiar: {FormatPercentage(_serproConfig.Value.DatavalidMinSimilarity)})");
    }

    private (bool isApproved, string details) analyzeQrCodeResult(QRCodeResult qrCode)
    {
        if (qrCode == null) return (false, "Não executado");

        if (qrCode.CodigoRetorno != null)
            return (false, $"Erro na validação: {qrCode.CodigoRetorno}");

        // A null similarity also differs from 1, so it counts as a divergent name.
        if (qrCode.NomeSimilaridade != 1)
			return (false, $"Nome divergente (similaridade: {FormatPercentage(qrCode.NomeSimilaridade)})");

        return (true, "QR Code validado com sucesso");
    }

    /// <summary>
    /// For TotalValid, a failure in both checks gives the combined message; otherwise the first
    /// failing check is named. For example, an approved facial check with a name similarity of 0.8
    /// gives "REPROVADO - Falha na validação do QR Code". For other types, the QR result is
    /// computed but ignored.
    /// </summary>
    private (string overall, string biometry, string? qrCode) determineOverallStatus(
        PFFacialQRCodeResult result, DocumentValidation documentValidation)
    {
        var biometry = analyzeBiometryResult(result.BiometriaFacial);
        var qrCodeResult = analyzeQrCodeResult(result.QRCode);
        
        var includeQrCode = documentValidation.Type == Api.DocumentValidationTypes.SerproValidDocumentoscopiaTotalValid;

        // Determine overall status based on validation type
        var overall = includeQrCode
            ? !biometry.isApproved && !qrCodeResult.isApproved ? "REPROVADO - Falhas na facial e QR Code"
            : !biometry.isApproved ? "REPROVADO - Falha na validação facial"
            : !qrCodeResult.isApproved ? "REPROVADO - Falha na validação do QR Code"
            : "APROVADO - Todas as validações foram bem-sucedidas"
            : !biometry.isApproved ? "REPROVADO - Falha na validação facial" : "APROVADO - Sucesso na validação facial";

        return (overall, biometry.details, includeQrCode ? qrCodeResult.details : null);
    }
    
    /// <summary>
    /// Maps the three-state field check to its label, with null meaning the field was not checked.
    /// </summary>
    private string formatValidationStatus(bool? isValid)
    {
        return isValid switch
        {
            null => "N/A",
            false => "Divergência",
            true => "Validado"
        };
    }
}
