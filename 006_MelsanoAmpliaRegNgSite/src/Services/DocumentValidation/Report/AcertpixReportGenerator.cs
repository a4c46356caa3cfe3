/*
 * Turns a stored Acertpix webhook JSON into a PDF validation report. GenerateReportAsync
 * deserializes the payload and picks one of two layouts: a detailed one built from the Laudo's
 * content and validation lists when a Laudo is present, otherwise a short one from the Analise
 * fields with a status label mapped from the numeric code. Both paths open an iTextSharp Document
 * over a PdfCopy that writes to the caller's stream. They build the report page through the
 * inherited ConcatNewPdfAsync callback, then append the document images. The Document is closed in
 * finally whether or not generation failed.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Webhooks.Models;
using Microsoft.Extensions.Logging;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report
{
    public class AcertpixReportGenerator : DocumentValidationReportGenerator
    {
        /// <summary>
        /// Declared with new, so this hides rather than overrides the base Type: code that holds
        /// the instance as DocumentValidationReportGenerator reads the base member, not
        /// Acertpix_Score.
        /// </summary>
        public new DocumentValidationTypes Type => DocumentValidationTypes.Acertpix_Score;
        protected override string ReportLogoName => "acertpix-logo.png";
        protected override string ReportTitle => "Relatório de Validação - Acertpix";
        private readonly ILogger<AcertpixReportGenerator> _logger;

        public AcertpixReportGenerator(
            ICustomizableAssetLoader customizableAssetLoader,
            IOptions<GeneralConfig> generalConfig,
            IStringLocalizer<ModelConverter> localizer,
            ILogger<AcertpixReportGenerator> logger,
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
            // Both branches read payload.Analise, so the JSON is expected to carry an Analise
            // object. A non-null Laudo inside it selects the detailed layout.
            var payload = JsonConvert.DeserializeObject<AcertpixWebhookPayload>(validationData);

            if (payload.Analise.Laudo != null)
            {
                await generateReportAsync(outStream, documentValidation, payload.Analise.Laudo);
            }
            else
            {
                await generateReportAsync(outStream, documentValidation, payload);
            }
        }

        /// <summary>
        /// Short layout, used when the webhook carried no Laudo. The Document is opened before try
        /// so finally can close it on every path. The lambda's steps run in order, so background,
        /// header and order info come before the analysis fields, and images are copied in only
        /// after the report page.
        /// </summary>
        private async Task generateReportAsync(
            Stream outStream,
            Entities.DocumentValidation documentValidation,
            AcertpixWebhookPayload data)
        {
            Document finalDoc = new Document();
            PdfCopy pdfCopy = new PdfCopy(finalDoc, outStream);
            finalDoc.Open();
            var order = documentValidation.Order;
            try
            {
                await ConcatNewPdfAsync(pdfCopy, async (doc) =>
                {
                    await AppendReportBackgroundAsync(doc);
                    AddHeader(doc);
                    AddOrderInfo(doc, order);
                    addData(doc, documentValidation, data);
                });
                await AddDocumentImagesAsync(pdfCopy, documentValidation);
            }
            catch (Exception ex)
            {
                // Logs with the order id and rethrows so the caller still sees the failure; the
                // finally block then closes the Document.
                _logger.LogError(ex, "Failed to generate Acertpix report for order {OrderId}: {Error}", order.Id, ex.Message);
                throw;
            }
            finally
            {
                finalDoc.Close();
            }
        }

        /// <summary>
        /// Writes only what is present: the id always, then the response date in the current
        /// culture's short-date format, the status label, and the reason text when it is non-empty.
        /// </summary>
        private void addData(Document doc, Entities.DocumentValidation documentValidation, AcertpixWebhookPayload data)
        {
            doc.Add(new Paragraph($"ID da análise: {data.Analise.Id}", RegularFont));

            if (data.Analise.DataResposta.HasValue)
            {
                doc.Add(new Paragraph($"Data da análise: " + data.Analise.DataResposta!.Value.ToString("d"), RegularFont));
            }

            if (data.Analise.Status.HasValue)
            {
                doc.Add(new Paragraph($"Status: " + getStatus(documentValidation, data.Analise.Status.Value), RegularFont));
            }

            if (!string.IsNullOrEmpty(data.Analise.MotivoTexto))
            {
                doc.Add(new Paragraph($"Motivo: " + data.Analise.MotivoTexto, RegularFont));
            }
        }

        /// <summary>
        /// Maps the numeric status through the table that matches the validation type. For plain
        /// Acertpix with expert review, the Pro table is tried first and the Score table only fills
        /// its gaps, so code 2 reads "Pendente" while 11 falls through to "Não Avaliado". Any other
        /// type leaves ret null. Any code that neither table knows throws ArgumentException, which
        /// aborts the whole report.
        /// </summary>
        private string getStatus(Entities.DocumentValidation documentValidation, int status)
        {
            string? ret = null;

            if (documentValidation.Type == DocumentValidationTypes.Acertpix_Pro)
            {
                ret = getProStatus(status);
            }
            else if (documentValidation.Type == DocumentValidationTypes.Acertpix_Score)
            {
                ret = getScoreStatus(status);
            }
            else if (documentValidation.Type == DocumentValidationTypes.Acertpix)
            {
                if (documentValidation.RequiresExpertReview)
                {
                    ret = getProStatus(status) ?? getScoreStatus(status);
                }
                else
                {
                    ret = getScoreStatus(status);
                }
            }

            if (string.IsNullOrEmpty(ret))
            {
                throw new ArgumentException($"Unexpected acertpix pro status {status}");
            }

            return ret;
        }

        /// <summary>
        /// Score table. Unlisted codes return null so that getStatus can fall back to the other
        /// table or throw.
        /// </summary>
        private string? getScoreStatus(int status) => status switch
        {
            0 or 1 or 2 or 21 => "Processando",
            11 => "Não Avaliado",
            30 => "Fora da política",
            12 => "Reprovado",
            13 => "Suspeito",
            15 => "Aprovado",
            _ => null,
        };

        /// <summary>
        /// Pro table. Code 99 also reads as processing, and unlisted codes return null.
        /// </summary>
        private string? getProStatus(int status) => status switch
        {
            0 or 1 => "Processando",
            2 or 21 => "Pendente",
            3 => "Reprovado",
            4 => "Aprovado",
            5 => "Com Risco",
            6 => "Documento Não Reconhecido",
            7 => "Erro",
            8 => "Qualidade",
            99 => "Processando",
            _ => null
        };

        /// <summary>
        /// Detailed layout built from the Laudo. The null check guards direct calls, since
        /// GenerateReportAsync only reaches here with a non-null Laudo. The page order matches the
        /// short layout, with analysis info and the validation table in place of addData.
        /// </summary>
        private async Task generateReportAsync(
            Stream outStream,
            Entities.DocumentValidation documentValidation,
            Laudo laudoResponse)
        {
            ArgumentNullException.ThrowIfNull(laudoResponse, nameof(laudoResponse));

            Document finalDoc = new Document();
            PdfCopy pdfCopy = new PdfCopy(finalDoc, outStream);
            finalDoc.Open();
            var order = documentValidation.Order;
            try
            {
                await ConcatNewPdfAsync(pdfCopy, async (doc) =>
                {
                    await AppendReportBackgroundAsync(doc);
                    AddHeader(doc);
                    AddOrderInfo(doc, order);
                    addAnalysisInfo(doc, laudoResponse);
                    addValidationResults(doc, laudoResponse);
                });
                await AddDocumentImagesAsync(pdfCopy, documentValidation);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to generate Acertpix report for order {OrderId}: {Error}", order.Id, ex.Message);
                throw;
            }
            finally
            {
                finalDoc.Close();
            }
        }

        private void addAnalysisInfo(Document doc, Laudo laudoResponse)
        {
            // A missing content list is treated as empty, so the three summary lines read "Não
            // disponível" and the Informações Gerais table is skipped.
            var contentItems = laudoResponse.ConteudoPadraoAnalise ?? new List<ConteudoPadraoAnalise>();

            // Extract key information from content items
            var idAnalise = getValueFromContent(contentItems, "ID da Análise");
            // These summary values are looked up by title ignoring case and also appear again as
            // rows of the full table below.
            var dataAnalise = getValueFromContent(contentItems, "Data Análise");
            var statusDocumento = getValueFromContent(contentItems, "Status do Documento");

            doc.Add(new Paragraph($"ID da análise: {idAnalise ?? "Não disponível"}", RegularFont));
            doc.Add(new Paragraph($"Data da análise: {dataAnalise ?? "Não disponível"}", RegularFont));
            doc.Add(new Paragraph($"Status do documento: {statusDocumento ?? "Não disponível"}", RegularFont));

            if (contentItems.Count != 0)
            {
                AddSection(doc, "Informações Gerais", createInfoTable(contentItems));
            }
        }

        private void addValidationResults(Document doc, Laudo laudoResponse)
        {
            // A null list becomes empty, so the whole section is simply omitted.
            var validationItems = laudoResponse.ConteudoValidacaoDocumento ?? new List<ConteudoValidacaoDocumento>();
            if (validationItems.Any())
            {
                AddSection(doc, "Resultados da Validação", createValidationTable(validationItems));
            }
        }

        private PdfPTable createInfoTable(List<ConteudoPadraoAnalise> infoItems)
        {
            // Column widths are relative, so the value column is twice the width of the field
            // column.
            var infoTable = CreateStyledTable(2, new float[] { 1f, 2f });
            AddTableHeaders(infoTable, "Campo", "Valor");

            foreach (var (item, i) in infoItems.Select((item, i) => (item, i)))
            {
                // Index parity passes true for rows 1, 3, 5 and so on, which lets the styled rows
                // alternate. A null title or value prints "Não disponível".
                AddDataRow(infoTable, i % 2 == 1, item.Titulo ?? "Não disponível", item.Valor ?? "Não disponível");
            }

            return infoTable;
        }

        private PdfPTable createValidationTable(List<ConteudoValidacaoDocumento> validationItems)
        {
            // Three equal columns hold the field, the value and the validation message, each with
            // the same null fallback and alternating row flag.
            var validationTable = CreateStyledTable(3, new float[] { 1f, 1f, 1f });
            AddTableHeaders(validationTable, "Campo", "Valor", "Resultado da Validação");

            foreach (var (item, i) in validationItems.Select((item, i) => (item, i)))
            {
                AddDataRow(validationTable,
                    i % 2 == 1,
                    item.Campo ?? "Não disponível",
                    item.Valor ?? "Não disponível",
                    item.MensagemValidacao ?? "Não disponível");
            }

            return validationTable;
        }

        /// <summary>
        /// Returns the Valor of the first entry whose Titulo matches ignoring case. It returns null
        /// for a null list, an empty title, no match, or a match with a null Valor. When titles
        /// repeat, the earliest entry wins.
        /// </summary>
        private string? getValueFromContent(List<ConteudoPadraoAnalise> content, string title)
        {
            if (content == null || string.IsNullOrEmpty(title))
                return null;

            var item = content.FirstOrDefault(x => string.Equals(x.Titulo, title, StringComparison.OrdinalIgnoreCase));
            return item?.Valor;
        }
    }

}
