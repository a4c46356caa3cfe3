/*
 * Builds PDF reports on an order's PSBio results from JSON payloads. Each public entry point
 * deserializes the string with Newtonsoft.Json, into either a CPF-existence response or biometrics
 * data, and passes the typed object to a private builder. Each builder opens a Document backed by
 * a PdfCopy over the output stream. It composes one generated page set through the base class's
 * ConcatNewPdfAsync: background, header, then two-column summary tables. The biometrics report
 * then appends the face photo as a separate document. The Document is closed in a finally block.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services
{
    /// <summary>
    /// Geração de relatórios PDF para resultados de validação NorletraPSBio
    /// </summary>
    public partial class NorletraPSBioReportGenerator : BaseReportGenerator
    {
        public NorletraPSBioReportGenerator(
            ICustomizableAssetLoader customizableAssetLoader,
            IOptions<GeneralConfig> generalConfig,
            IStringLocalizer<BaseDocumentGenerator> localizer,
            ILogger<NorletraPSBioReportGenerator> logger,
            BlobStorage blobStorage
        ) : base(customizableAssetLoader, generalConfig, logger, blobStorage)
        {
            this.localizer = localizer;
        }

        private IStringLocalizer<BaseDocumentGenerator> localizer;

        protected override string ReportTitle => "Relatório de Validação Biométrica - PSBio";

        public async Task GenerateCpfExistsReportAsync(Stream outStream, BrazilOrder brazilOrder, string data)
        {
            // The payload must be JSON shaped like CpfExistsWithSourceResponse; its Result,
            // Source, agency, Idn and ExtraInfo fields feed the summary rows.
            var cpfExistsData = JsonConvert.DeserializeObject<CpfExistsWithSourceResponse>(data);

            await this.generateCpfExistsReportAsync(outStream, brazilOrder, cpfExistsData);
        }

        private async Task generateCpfExistsReportAsync(Stream outStream, BrazilOrder brazilOrder,
            CpfExistsWithSourceResponse cpfExistsData)
        {
            var finalDoc = new Document();
            // The PdfCopy is bound to the Document before Open, and every page later produced is
            // copied into it and written to outStream.
            var pdfCopy = new PdfCopy(finalDoc, outStream);

            finalDoc.Open();

            try
            {
                // The callback writes into a freshly generated document that is then concatenated
                // into pdfCopy; its steps run in order, with the background first, then the
                // header, then the summary section.
                await this.ConcatNewPdfAsync(pdfCopy, async (doc) =>
                {
                    await this.AppendReportBackgroundAsync(doc);

                    // Cabeçalho
                    this.AddHeader(doc);

                    // Resumo da consulta
                    this.addCpfExistsSummary(doc, brazilOrder, cpfExistsData);
                });
            }
            finally
            {
                // Closing the Document finishes the PDF in outStream; because it sits in finally,
                // it runs even when a step above throws.
                finalDoc.Close();
            }
        }

        private void addCpfExistsSummary(Document doc, BrazilOrder brazilOrder, CpfExistsWithSourceResponse cpfExistsData)
        {
            // Two columns with relative widths 40 and 60, so labels take 40% of the table width
            // and values 60%.
            var summaryTable = this.CreateAutoAlternatingTable(2, new float[] { 40f, 60f });

            this.AddTableHeaders(summaryTable.GetTable(), "Campo", "Valor");

            // The holder's CPF is passed through Util.FormatCpf before display, while the protocol
            // and name are shown as stored.
            summaryTable
                .AddDataRow("Protocolo", brazilOrder.Number)
                .AddDataRow("Nome", brazilOrder.TypedHolder.Name)
                .AddDataRow("CPF", Classes.Util.FormatCpf(brazilOrder.TypedHolder.Cpf))

                // Dados da consulta de existência de CPF
                .AddDataRow("Resultado", cpfExistsData.Result ? "CPF Encontrado" : "CPF Não Encontrado")
                .AddDataRow("Fonte", cpfExistsData.Source?.ToString())
                .AddDataRow("Agência PSBio", cpfExistsData.AgencyPsbioId)
                .AddDataRow("Tipo de Agência", cpfExistsData.AgencyType);

            // Idn and ExtraInfo rows appear only when the value is non-blank, so a null, empty or
            // whitespace-only value leaves no row at all.
            if (!string.IsNullOrWhiteSpace(cpfExistsData.Idn))
            {
                summaryTable.AddDataRow("Idn", cpfExistsData.Idn);
            }

            if (!string.IsNullOrWhiteSpace(cpfExistsData.ExtraInfo))
            {
                summaryTable.AddDataRow("Informações Extras", cpfExistsData.ExtraInfo);
            }

            this.AddSection(doc, "Consulta de existência de CPF", summaryTable.GetTable());
        }

        public async Task GenerateReportAsync(Stream outStream, BrazilOrder brazilOrder, string data)
        {
            // The payload must be JSON shaped like Api.NorletraPSBio.BiometricsData; its BodyParts
            // list and IcaoJustification drive both the summary and the photo page.
            var biometricsData = JsonConvert.DeserializeObject<Api.NorletraPSBio.BiometricsData>(data);

            await this.generateReportAsync(outStream, brazilOrder, biometricsData);
        }

        private async Task generateReportAsync(Stream outStream, BrazilOrder brazilOrder,
            Api.NorletraPSBio.BiometricsData biometricsData)
        {
            var finalDoc = new Document();
            var pdfCopy = new PdfCopy(finalDoc, outStream);

            finalDoc.Open();

            try
            {
                await this.ConcatNewPdfAsync(pdfCopy, async (doc) =>
                {
                    await this.AppendReportBackgroundAsync(doc);

                    // Cabeçalho
                    this.AddHeader(doc);

                    // Resumo da validação
                    this.addBiometricValidationSummary(doc, brazilOrder, biometricsData);

                    // Detalhes da transação
                    this.addBiometricDetails(doc, brazilOrder);
                });

                // Foto do participante
                await this.addBiometricPhotoAsync(pdfCopy, biometricsData);
            }
            finally
            {
                finalDoc.Close();
            }
        }

        private void addBiometricDetails(Document doc, BrazilOrder brazilOrder)
        {
            this.addBiometricTransactionDetails(doc, "Transação biométrica",
                brazilOrder.NorletraPSBioTcn, brazilOrder.NorletraPSBioOperation, brazilOrder.NorletraPSBioStatus);

            // The related transaction section is added only when its TCN is non-blank; otherwise
            // the report holds a single transaction table.
            if (!string.IsNullOrWhiteSpace(brazilOrder.NorletraPSBioRelatedTransactionTcn))
            {
                this.addBiometricTransactionDetails(doc, "Transação biométrica relacionada",
                    brazilOrder.NorletraPSBioRelatedTransactionTcn, brazilOrder.NorletraPSBioRelatedTransactionOperation,
                    brazilOrder.NorletraPSBioRelatedTransactionStatus);
            }
        }

        private void addBiometricValidationSummary(Document doc, BrazilOrder brazilOrder, Api.NorletraPSBio.BiometricsData biometricsData)
        {
            var summaryTable = this.CreateAutoAlternatingTable(2, new float[] { 40f, 60f });

            this.AddTableHeaders(summaryTable.GetTable(), "Campo", "Valor");

            summaryTable
                .AddDataRow("Protocolo", brazilOrder.Number)
                .AddDataRow("Nome", brazilOrder.TypedHolder.Name)
                .AddDataRow("CPF", Classes.Util.FormatCpf(brazilOrder.TypedHolder.Cpf))
                .AddDataRow("Partes biométricas coletadas", (biometricsData?.BodyParts?.Count ?? 0).ToString());

            // The ICAO justification row is added only when the justification is present and
            // non-blank.
            if (!string.IsNullOrWhiteSpace(biometricsData?.IcaoJustification))
            {
                summaryTable.AddDataRow("Justificativa ICAO", biometricsData.IcaoJustification);
            }

            this.AddSection(doc, "Resumo da validação biométrica", summaryTable.GetTable());
        }

        /// <summary>
        /// Each argument may be null. The TCN, operation and status rows then get null values, and
        /// "Fraude confirmada" shows Sim or Não only when a status object exists.
        /// </summary>
        private void addBiometricTransactionDetails(Document doc, string title, string? tcn, Api.NorletraPSBio.NorletraPSBioOperationTypes? operation, NorletraPSBioStatusModel? status)
        {
            var detailsTable = this.CreateAutoAlternatingTable(2, new float[] { 40f, 60f });

            this.AddTableHeaders(detailsTable.GetTable(), "Campo", "Valor");

            detailsTable
                .AddDataRow("TCN", tcn)
                .AddDataRow("Operação", operation?.ToString())
                .AddDataRow("Situação local", status?.LocalStatus)
                .AddDataRow("Situação PSBio", status?.PsbioStatus)
                .AddDataRow("Fraude confirmada", status == null ? null : (status.ConfirmedFraud ? "Sim" : "Não"));

            this.AddSection(doc, title, detailsTable.GetTable());
        }

        private async Task addBiometricPhotoAsync(PdfCopy pdfCopy, Api.NorletraPSBio.BiometricsData biometricsData)
        {
            // Only the first body part of type Face is used, and a null BodyParts list yields no
            // match.
            var faceBodyPart = biometricsData.BodyParts
                ?.FirstOrDefault(bp => bp.BodyPart == Api.NorletraPSBio.BodyPartTypes.Face);

            // Nothing is appended when there is no face entry or its Data is null, so the PDF then
            // ends with the generated report pages.
            if (faceBodyPart?.Data != null)
            {
                await this.AddDocumentFileAsync(pdfCopy, faceBodyPart.Data, "Foto Biométrica Facial");
            }
        }
    }
}
