/*
 * Builds PDF reports of the SAF searches recorded for an order. The two public entry points load
 * the stored JSON from blob storage by the order's storage id and pass it to the matching
 * Generate*ReportAsync. That method deserializes the JSON, opens a PdfCopy over the output stream
 * and, through the base class's ConcatNewPdfAsync, lays out background, header, order info, two
 * tables and a result paragraph. Table rows come from GetSafTable, GetSafHeaderCell and
 * GetSafCell, which share a two-column layout. Physical-feature rows are resolved through
 * SafCache, and the output document is closed in a finally block even when generation throws.
 */
using Melsano.AmpliaRegNg.Api.Saf;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Configuration;
using iTextSharp.text.pdf;
using iTextSharp.text;
using Melsano.Spa.Engine.Services;
using Newtonsoft.Json;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services.ReportGeneration
{
    /// <summary>
    /// Constructor parameters go to the base class and are also copied into the private fields
    /// below, so both classes hold references to the same services.
    /// </summary>
    public class SafReportGenerator(
        ICustomizableAssetLoader customizableAssetLoader,
        IOptions<GeneralConfig> generalConfig,
        ILogger<SafReportGenerator> logger,
        BlobStorage blobStorage,
        SafCache safCache) : BaseReportGenerator(customizableAssetLoader, generalConfig, logger, blobStorage)
    {
        private readonly IOptions<GeneralConfig> generalConfig = generalConfig;
        private readonly ILogger<SafReportGenerator> logger = logger;
        private readonly BlobStorage blobStorage = blobStorage;
        private readonly SafCache safCache = safCache;

        /// <summary>
        /// Each access creates a new 7-point Helvetica Font, and subclasses may override it.
        /// </summary>
        protected virtual Font BodyRegularFont => new Font(Font.HELVETICA, 7, Font.NORMAL);
        protected virtual Font BodyBoldFont => new Font(Font.HELVETICA, 7, Font.BOLD);

        protected override string ReportLogoName => "receita-federal-logo.png";
        protected override string ReportTitle => "Relatório de consultas SAF";

        public async Task GenerateSearchByOrderDataReportAsync(Stream outStream, Order order)
        {
            // An order without a stored search id fails here, before any PDF work starts.
            var safSearchByOrderDataString = await blobStorage.GetStringAsync(BlobStorageFolders.SafSearchByOrderData, order.SafSearchByOrderDataStorageId!.Value.ToString());
            var header = "Informações da Consulta SAF por dados do pedido";
            // The blob string is forced non-null with ! and is not checked before it reaches
            // JsonConvert.
            await GenerateSafSearchByOrderDataReportAsync(outStream, order, safSearchByOrderDataString!, header);
        }

        public async Task GenerateSearchByQueryReportAsync(Stream outStream, Order order)
        {
            var safQueryString = await blobStorage.GetStringAsync(BlobStorageFolders.SafSearchByQuery, order.SafSearchByQueryStorageId!.Value.ToString());
            var header = "Informações da Consulta SAF por busca";
            await GenerateSafSearchByQueryReportAsync(outStream, order, safQueryString!, header);
        }

        public async Task GenerateSafSearchByQueryReportAsync(Stream outStream, Order order, string safQueryDataString, string header)
        {
            // Deserialization runs before the try block, so malformed JSON throws without reaching
            // the error log below.
            var searchData = JsonConvert.DeserializeObject<SafSearchByQuery>(safQueryDataString)!;

            // finalDoc must be opened before pages are copied into pdf. Closing it in finally also
            // closes the writer and finishes the PDF.
            Document finalDoc = new Document();
            PdfCopy pdf = new PdfCopy(finalDoc, outStream);
            finalDoc.Open();
            try
            {
                // ConcatNewPdfAsync receives pdf and a callback that fills a Document, and the
                // calls inside run in the order their content appears.
                await ConcatNewPdfAsync(pdf, async (Document doc) =>
                {
                    await AppendReportBackgroundAsync(doc);
                    AddHeader(doc);
                    AddOrderInfo(doc, order);

                    AddSection(doc, "Dados gerais", GetSafHeaderSection(searchData));

                    AddSection(doc, "Consulta por características físicas", GetSafQueryByQuerySection(searchData));

                    addSafQueryByQueryDetails(doc, searchData);
                });

            }
            catch (Exception ex)
            {
                // Logs the order id and rethrows with throw;, which keeps the original stack
                // trace. The finally block still runs afterwards.
                logger.LogError(ex, "Failed to generate SAF report for order {OrderId}: {Error}", order.Id, ex.Message);
                throw;
            }
            finally
            {
                finalDoc.Close();
            }
        }

        /// <summary>
        /// Mirrors GenerateSafSearchByQueryReportAsync but deserializes SafSearchByOrderData and
        /// lays out a biographic-data section in place of the physical-feature section.
        /// </summary>
        public async Task GenerateSafSearchByOrderDataReportAsync(Stream outStream, Order order, string safQueryDataString, string header)
        {
            var searchData = JsonConvert.DeserializeObject<SafSearchByOrderData>(safQueryDataString)!;

            Document finalDoc = new Document();
            PdfCopy pdf = new PdfCopy(finalDoc, outStream);
            finalDoc.Open();
            try
            {
                await ConcatNewPdfAsync(pdf, async (Document doc) =>
                {
                    await AppendReportBackgroundAsync(doc);
                    AddHeader(doc);
                    AddOrderInfo(doc, order);

                    AddSection(doc, "Dados gerais", GetSafHeaderSection(searchData));

                    AddSection(doc, "Consulta por dados biográficos", GetSafQueryByOrderDataSection(searchData));

                    addSafQueryByOrderDataDetails(doc, searchData);
                });

            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to generate SAF report for order {OrderId}: {Error}", order.Id, ex.Message);
                throw;
            }
            finally
            {
                finalDoc.Close();
            }
        }

        /// <summary>
        /// Only Matches is read, so the base SafSearch type is enough here.
        /// </summary>
        private void addSafQueryByOrderDataDetails(Document doc, SafSearch searchData)
        {
            doc.Add(new Paragraph("Resultado da consulta", BoldFont) { SpacingBefore = 10 });

            var resultMessage = "A consulta automática aos dados biográficos foi realizada com sucesso e";
            // The branches only pick Portuguese singular or plural wording. Zero gives "NENHUMA",
            // one gives the singular sentence, and 3 gives " 3 fraudes ou tentativas de fraude
            // foram encontradas." Any other count, negative included, takes the plural branch.
            if (searchData.Matches == 0)
            {
                resultMessage += " NENHUMA fraude ou tentativa de fraude foram encontradas.";
            }
            else if (searchData.Matches == 1)
            {
                resultMessage += " 1 fraude ou tentativa de fraude foi encontrada.";
            }
            else
            {
                resultMessage += $" {searchData.Matches} fraudes ou tentativas de fraude foram encontradas.";
            }
            doc.Add(new Paragraph(resultMessage, RegularFont) { SpacingBefore = 10 });
        }

        private void addSafQueryByQueryDetails(Document doc, SafSearchByQuery searchData)
        {
            doc.Add(new Paragraph("Resultado da consulta", BoldFont) { SpacingBefore = 10 });

            // Same counting scheme as the biographic result, with "registro" wording.
            var resultMessage = "A consulta por características físicas foi realizada com sucesso e retornou";
            if (searchData.Matches == 0)
            {
                resultMessage += " NENHUM registro.";
            }
            else if (searchData.Matches == 1)
            {
                resultMessage += " 1 registro.";
            }
            else
            {
                resultMessage += $" {searchData.Matches} registros.";
            }
            doc.Add(new Paragraph(resultMessage, RegularFont) { SpacingBefore = 10 });

            // Mixes regular and bold chunks in one paragraph so only the agent and the verdict are
            // bold.
            var resultMessageParagraph = new Paragraph("Pesquisa realizada por ", RegularFont) { SpacingBefore = 10 };
            // A null name or identifier concatenates as empty text, so missing values give output
            // such as "Name ()".
            resultMessageParagraph.Add(new Chunk(searchData.AgentName + " (" + searchData.AgentIdentifier + ")", BoldFont));
            resultMessageParagraph.Add(new Chunk(". Pedido foi marcado como ", RegularFont));
            if (searchData.Suspect)
            {
                resultMessageParagraph.Add(new Chunk("suspeito", BoldFont));
            }
            else
            {
                resultMessageParagraph.Add(new Chunk("não suspeito", BoldFont));
            }
            resultMessageParagraph.Add(new Chunk(".", RegularFont));
            doc.Add(resultMessageParagraph);
        }

        /// <summary>
        /// Rows are label/value pairs across the two columns, and the header cell spans both.
        /// </summary>
        protected PdfPTable GetSafHeaderSection(SafSearch searchData)
        {
            var table = GetSafTable();

            table.AddCell(GetSafHeaderCell("Dados da consulta"));

            table.AddCell(GetSafCell("Nome da AR"));
            table.AddCell(GetSafCell(searchData.AuthorityName));

            table.AddCell(GetSafCell("Data da consulta"));
            // The search date is converted with ToDefaultTimeZone using GeneralConfig before
            // formatting with ToDateTimeGmtString.
            table.AddCell(GetSafCell(searchData.SearchDate.ToDefaultTimeZone(generalConfig.Value).ToDateTimeGmtString()));
            return table;
        }

        protected PdfPTable GetSafQueryByOrderDataSection(SafSearchByOrderData queryData)
        {
            var table = GetSafTable();

            table.AddCell(GetSafHeaderCell("Dados pesquisados"));

            table.AddCell(GetSafCell("CPF"));
            table.AddCell(GetSafCell(queryData.Cpf));

            table.AddCell(GetSafCell("Nome"));
            table.AddCell(GetSafCell(queryData.Name));

            table.AddCell(GetSafCell("Email"));
            table.AddCell(GetSafCell(queryData.EmailAddress));

            // CNPJ and organization rows appear only when non-empty, so a search without them has
            // three data rows. CPF, name and email always appear and are blank when null.
            if (!string.IsNullOrEmpty(queryData.Cnpj))
            {
                table.AddCell(GetSafCell("CNPJ"));
                table.AddCell(GetSafCell(queryData.Cnpj));
            }

            if (!string.IsNullOrEmpty(queryData.OrganizationName))
            {
                table.AddCell(GetSafCell("Razão Social"));
                table.AddCell(GetSafCell(queryData.OrganizationName));
            }

            return table;
        }

        protected PdfPTable GetSafQueryByQuerySection(SafSearchByQuery queryData)
        {
            var table = GetSafTable();

            table.AddCell(GetSafHeaderCell("Dados pesquisados"));

            // With null Features only the header row is emitted. Otherwise each value resolved by
            // SafCache adds a row with its type name and its own name.
            if (queryData.Features is not null)
            {
                var featureValues = safCache.GetFeatureValue(queryData.Features);
                foreach (var featureValue in featureValues)
                {
                    table.AddCell(GetSafCell(featureValue.Type.Name));
                    table.AddCell(GetSafCell(featureValue.Name));
                }
            }
            return table;
        }

        /// <summary>
        /// Relative widths 33 and 67 split the full page width into about one third for labels and
        /// two thirds for values.
        /// </summary>
        protected PdfPTable GetSafTable() => new PdfPTable(new float[] { 33, 67 })
        {
            WidthPercentage = 100,
            SpacingBefore = 10,
        };

        /// <summary>
        /// Colspan 2 makes the header a full-width grey band above the label/value rows.
        /// </summary>
        protected PdfPCell GetSafHeaderCell(string text) => new PdfPCell(GetParagraph(text, BodyBoldFont))
        {
            Colspan = 2,
            Border = Rectangle.NO_BORDER,
            BackgroundColor = new BaseColor(190, 190, 190)
        };

        /// <summary>
        /// Null text becomes "" so every row still gets its cell. With no font passed, GetParagraph
        /// falls back through GetChunk to BodyRegularFont.
        /// </summary>
        protected PdfPCell GetSafCell(string text) => new PdfPCell(GetParagraph(text ?? ""))
        {
            Border = Rectangle.BOTTOM_BORDER,
            BorderColor = new BaseColor(211, 211, 211)
        };

        protected Chunk GetChunk(string text, Font? font = null) => new Chunk(text, font ?? this.BodyRegularFont);

        /// <summary>
        /// Leading defaults to 12 when null, and a null text adds no chunk. For example,
        /// GetParagraph("x") has leading 12, spacing 0 and one 7-point regular chunk.
        /// </summary>
        protected Paragraph GetParagraph(string? initialChunkText = null, Font? initialChunkFont = null, int spaceBefore = 0, int? leading = null)
        {
            var paragraph = new Paragraph
            {
                Leading = leading == null ? 12 : leading.Value,
                SpacingBefore = spaceBefore,
            };
            if (initialChunkText is not null)
            {
                paragraph.Add(GetChunk(initialChunkText, initialChunkFont));
            }
            return paragraph;
        }
    }
}
