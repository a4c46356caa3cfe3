/*
 * Renders a stored PFBasicaResult JSON, a CPF check against the RFB and Renach bases, as a PDF.
 * GenerateReportAsync deserializes the JSON, and the private overload opens a Document over a
 * PdfCopy on the caller's stream. It then adds background, header and order info through the
 * inherited helpers, followed by a summary table and one detail table for each base that returned
 * data, and finally appends the document images. The summary's verdicts come from analyzeRFBResult
 * and analyzeCNHResult, which judge from existence flags, name similarity and birth-date match,
 * while the detail tables list each field as received.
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
using Melsano.SerproClient.Api;
using Melsano.SerproClient.Api.PFBasicaV4;
using Melsano.SerproClient.Api.Result;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report
{
    public class DataValidBasicReportGenerator : DocumentValidationReportGenerator
    {
        protected override string ReportLogoName => "datavalid-logo.png";
        protected override string ReportTitle => "Relatório de Validação - Datavalid";
        private readonly ILogger<DataValidBasicReportGenerator> _logger;

        public DataValidBasicReportGenerator(
            ICustomizableAssetLoader customizableAssetLoader,
            IOptions<GeneralConfig> generalConfig,
            IStringLocalizer<ModelConverter> localizer,
            ILogger<DataValidBasicReportGenerator> logger,
            BlobStorage blobStorage,
            AppDbContext dbContext)
            : base(customizableAssetLoader, generalConfig, localizer, logger, blobStorage, dbContext)
        {
            _logger = logger;
        }

        public async Task GenerateReportAsync(
            Stream outStream,
            Entities.DocumentValidation documentValidation,
            string validationData)
        {
            var response = JsonConvert.DeserializeObject<PFBasicaResult>(validationData);
            await generateReportAsync(outStream, documentValidation, response);
        }

        /// <summary>
        /// The Document is opened before try so finally can close it on every path. The report page
        /// is built before images are appended, so it comes first in the output.
        /// </summary>
        private async Task generateReportAsync(
            Stream outStream,
            Entities.DocumentValidation documentValidation,
            PFBasicaResult response)
        {
            Document finalDoc = new Document();
            PdfCopy pdfCopy = new PdfCopy(finalDoc, outStream);
            finalDoc.Open();
            var order = documentValidation.Order;
            try
            {
                await ConcatNewPdfAsync(pdfCopy, async doc =>
                {
                    await AppendReportBackgroundAsync(doc);
                    AddHeader(doc);
                    AddOrderInfo(doc, order);
                    addValidationResults(doc, response);
                });
                await AddDocumentImagesAsync(pdfCopy, documentValidation);
            }
            catch (Exception ex)
            {
                // Logs with the order id, then rethrows; the Document is still closed in finally.
                _logger.LogError(ex, "Failed to generate DataValid report for order {OrderId}: {Error}", order.Id, ex.Message);
                throw;
            }
            finally
            {
                finalDoc.Close();
            }
        }

        /// <summary>
        /// The summary is always written. Detail sections follow only for bases with a non-null
        /// result, Renach before RFB, which is the reverse of the order of the summary rows.
        /// </summary>
        private void addValidationResults(Document doc, PFBasicaResult response)
        {
            addValidationSummary(doc, response);

            if (response.CNH != null)
            {
                AddSection(doc, "Validação de CPF na base do Registro Nacional de Habilitação (Renach)",
                    createCNHValidationsTable(response.CNH));
            }

            if (response.RFB != null)
            {
                AddSection(doc, "Validação de CPF na base da Receita Federal do Brasil (RFB)",
                    createRFBValidationsTable(response.RFB));
            }
        }

        /// <summary>
        /// Nome is a string compared exactly to "true", so null or any other text shows
        /// "Divergência". The nullable boolean fields go through formatValidationStatus, where null
        /// shows "N/A".
        /// </summary>
        private PdfPTable createRFBValidationsTable(RFBResult rfbResult)
        {
            var table = CreateStyledTable(2, new float[] { 1f, 1f });
            AddTableHeaders(table, "Campo", "Valor");

            (string, string)[] rows = new (string, string)[]
            {
        ("Nome", rfbResult.Nome == "true" ? "Validado" : "Divergência"),
        ("Similaridade do Nome", FormatPercentage(rfbResult.NomeSimilaridade)),
        ("Situação CPF", formatValidationStatus(rfbResult.SituacaoCpf)),
        ("Data de Nascimento", formatValidationStatus(rfbResult.DataNascimento))
            };

            foreach (var (row, i) in rows.Select((r, i) => (r, i)))
            {
                AddDataRow(table, i % 2 == 1, row.Item1, row.Item2);
            }

            return table;
        }

        /// <summary>
        /// Same layout as the RFB table without the CPF situation row. The index parity gives row
        /// flags false, true, false.
        /// </summary>
        private PdfPTable createCNHValidationsTable(CNHResult cnhResult)
        {
            var table = CreateStyledTable(2, new float[] { 1f, 1f });
            AddTableHeaders(table, "Campo", "Valor");

            (string, string)[] rows = new (string, string)[]
            {
        ("Nome", cnhResult.Nome == "true" ? "Validado" : "Divergência"),
        ("Similaridade do Nome", FormatPercentage(cnhResult.NomeSimilaridade)),
        ("Data de Nascimento", formatValidationStatus(cnhResult.DataNascimento))
            };

            foreach (var (row, i) in rows.Select((r, i) => (r, i)))
            {
                AddDataRow(table, i % 2 == 1, row.Item1, row.Item2);
            }

            return table;
        }

        private void addValidationSummary(Document doc, PFBasicaResult response)
        {
            doc.Add(new Paragraph("Resumo da Validação", SectionTitleFont)
            {
                SpacingBefore = 20f,
                SpacingAfter = 10f
            });

            var summaryTable = CreateStyledTable(2, new float[] { 1f, 1f });
            // KeepTogether keeps the three-row summary on one page instead of letting it split
            // across pages.
            summaryTable.KeepTogether = true;
            AddTableHeaders(summaryTable, "Verificação", "Resultado");

            // Determine overall status
            var (overallStatus, rfbStatus, cnhStatus) = determineOverallStatus(response);

            // Row flags are fixed to alternate, matching the index parity used by the detail
            // tables.
            AddDataRow(summaryTable, false, "Receita Federal do Brasil (RFB)", rfbStatus);
            AddDataRow(summaryTable, true, "Registro Nacional de Habilitação (Renach)", cnhStatus);
            AddDataRow(summaryTable, false, "Resultado Geral", overallStatus);

            doc.Add(summaryTable);
        }
        /// <summary>
        /// Checks run in order and the first failure wins: no RFB result, then RFBExiste false,
        /// then a similarity other than exactly 1, then a birth date that is explicitly false. A
        /// null birth date passes, and the Nome string is not consulted. Example: similarity 0.9
        /// with a matching birth date yields "Nome divergente (similaridade: ...)", with the value
        /// rendered by FormatPercentage.
        /// </summary>
        private (bool IsValid, string Message) analyzeRFBResult(PFBasicaResult pfBasicaResult)
        {
            if (pfBasicaResult.RFB == null)
                return (false, "Não executado");

            if (!pfBasicaResult.RFBExiste)
                return (false, "CPF não encontrado");

            if (pfBasicaResult.RFB.NomeSimilaridade != 1)
                return (false, $"Nome divergente (similaridade: {FormatPercentage(pfBasicaResult.RFB.NomeSimilaridade)})");

            if (pfBasicaResult.RFB.DataNascimento == false)
                return (false, $"Data de nascimento divergente");

            return (true, "CPF encontrado");
        }

        /// <summary>
        /// Same ordered rules, applied to the CNH result and CNHExiste.
        /// </summary>
        private (bool IsValid, string Message) analyzeCNHResult(PFBasicaResult pfBasicaResult)
        {
            if (pfBasicaResult.CNH == null)
                return (false, "Não executado");

            if (!pfBasicaResult.CNHExiste)
                return (false, "CPF não encontrado");

            if (pfBasicaResult.CNH.NomeSimilaridade != 1)
                return (false, $"Nome divergente (similaridade: {FormatPercentage(pfBasicaResult.CNH.NomeSimilaridade)})");

            if (pfBasicaResult.CNH.DataNascimento == false)
                return (false, $"Data de nascimento divergente");

            return (true, "CPF encontrado");
        }

        /// <summary>
        /// Combines the two verdicts. For example, a valid RFB result with a null CNH gives "Falha
        /// na validação Renach". The message for each base is returned alongside, for the summary
        /// rows.
        /// </summary>
        private (string OverallStatus, string RFBStatus, string CNHStatus) determineOverallStatus(PFBasicaResult result)
        {
            var rfbResult = analyzeRFBResult(result);
            var cnhResult = analyzeCNHResult(result);

            string overallStatus = (rfbResult.IsValid, cnhResult.IsValid) switch
            {
                (false, false) => "Falhas na RFB e Renach",
                (false, true) => "Falha na validação da RFB",
                (true, false) => "Falha na validação Renach",
                (true, true) => "CPF encontrado em ambas as bases de dados"
            };

            return (overallStatus, rfbResult.Message, cnhResult.Message);
        }

        /// <summary>
        /// Three-state label: null, for a field the base did not return, prints "N/A".
        /// </summary>
        private string formatValidationStatus(bool? isValid)
        {
            if (isValid == null)
                return "N/A";

            return isValid.Value ? "Validado" : "Divergência";
        }
    }
}
