/*
 * Reads and fills PDF AcroForm templates with iTextSharp, and loads uploaded CSV data from blob
 * storage. ReadPdfFormFields walks every form field and gathers the text, combo and signature
 * fields a template needs into a PdfTemplateFields, using CalculatePdfPosition to turn a signature
 * widget rectangle into a top-left placed mark. FillPdfForm writes values into a stamped copy of a
 * template: blank fields are matched to data by tooltip, and prefilled text is treated as a
 * template whose {name} placeholders are replaced. It then flattens the form. The CSV helpers read
 * an upload by its id and can reject a file with no rows.
 */
using iTextSharp.text.pdf;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static Melsano.Signer.Site.Business.Util.CsvUtilities;

namespace Melsano.Signer.Site.Business
{
    public class PdfFormService
    {
        /// <summary>
        /// The logger is created with the DocumentService category, so messages from this class are
        /// logged under that name.
        /// </summary>
        private readonly ILogger<DocumentService> logger;
        private readonly IOptions<VisualRepresentationConfig> visualRepresentationConfig;
        private readonly BlobStorage blobStorage;
        private readonly ExceptionBuilder exception;

        public PdfFormService(ILogger<DocumentService> logger, IOptions<VisualRepresentationConfig> visualRepresentationConfig, BlobStorage blobStorage, ExceptionBuilder exception)
        {
            this.logger = logger;
            this.visualRepresentationConfig = visualRepresentationConfig;
            this.blobStorage = blobStorage;
            this.exception = exception;
        }

        public PdfTemplateFields ReadPdfFormFields(byte[] pdfBytes)
        {
            PdfReader pdfReader = new PdfReader(pdfBytes);
            var acroFields = pdfReader.AcroFields.Fields;

            PdfTemplateFields requestedFields = new PdfTemplateFields();

            foreach (var field in acroFields.Keys)
            {
                var fieldName = field.ToString();
                int fieldType = pdfReader.AcroFields.GetFieldType(fieldName);
                var fieldItem = pdfReader.AcroFields.GetFieldItem(fieldName);
                // Takes the /TU entry (the field's user-facing alternate name in the PDF standard)
                // from the first merged widget dictionary that has one. It is null when no widget
                // carries a tooltip.
                var topmostFieldName = fieldItem.Merged
                    .Select(d => d?.Get(PdfName.Tu))
                    .FirstOrDefault(tu => tu != null)?.ToString();

                switch (fieldType)
                {
                    case AcroFields.FIELD_TYPE_TEXT:
                        var fieldValue = pdfReader.AcroFields.GetField(fieldName);
                        // A blank text field is requested by its own name. A prefilled one is
                        // treated as a template, and only the variables that GetTemplateVariables
                        // finds in its text are added.
                        if (string.IsNullOrWhiteSpace(fieldValue)) requestedFields.AddTextField(fieldName, topmostFieldName);
                        else fieldValue.GetTemplateVariables().ForEach(i => requestedFields.TextFields.Add(i));
                        break;
                    case AcroFields.FIELD_TYPE_COMBO:
                        var comboDisplayValue = pdfReader.AcroFields.GetListOptionDisplay(fieldName);
                        // A combo box is requested only when iTextSharp returns a display-option
                        // array for it.
                        if (comboDisplayValue != null)
                            requestedFields.AddTextField(fieldName, topmostFieldName);
                        break;

                    case AcroFields.FIELD_TYPE_SIGNATURE:
                        // GetFieldPositions returns five floats per widget: the page, then the
                        // rectangle. CalculatePdfPosition reads indices 0 to 4 only, so a
                        // signature field with several widgets is placed by its first one.
                        var position = pdfReader.AcroFields.GetFieldPositions(fieldName);
                        var pageSize = pdfReader.GetPageSize((int)position[0]);
                        var canvasSize = CalculatePdfPosition(position, pageSize.Height);
                        requestedFields.AddSignatureField(fieldName, topmostFieldName, canvasSize);
                        break;
                }
            }

            pdfReader.Close();
            return requestedFields;
        }

        /// <summary>
        /// Converts an iTextSharp widget rectangle (bottom-left origin) into a mark with a top-left
        /// origin. The height is kept, the width is derived from SignatureAspectRatio, and the mark
        /// is centred horizontally. Example: x=100, y=200, index 3=300, top=250, ratio 2,
        /// pageHeight 800. This gives height 50, width 100, TopLeftX (100+300-100)/2=150 and
        /// TopLeftY 800-200-50=550.
        /// </summary>
        public PrePositionedDocumentMarkModel CalculatePdfPosition(float[] position, float pageHeight)
        {
            var pageNumber = position[0];
            var x = position[1];
            var y = position[2];
            var width = position[3];
            var top = position[4];

            var heightPx = top - y;
            var height = heightPx;
            double widthPx = heightPx * visualRepresentationConfig.Value.SignatureAspectRatio;
            // Takes the midpoint of x and the index-3 coordinate, then subtracts half the derived
            // width, so the mark is centred between those two coordinates.
            var newX = (x + width - widthPx) / 2;
            // Since y plus heightPx equals top, this is pageHeight minus top: the rectangle's top
            // edge measured down from the top of the page.
            var newY = pageHeight - y - heightPx;

            PrePositionedDocumentMarkModel prePositioned = new PrePositionedDocumentMarkModel
            {
                Type = DocumentMarkType.Signature,
                PageNumber = (int)pageNumber,
                Width = widthPx,
                Height = height,
                TopLeftX = newX,
                TopLeftY = newY
            };

            return prePositioned;
        }
        /// <summary>
        /// Field names and original values are read from pdfReader, while new values go through the
        /// stamper, so edits never change what later fields read. tooltips maps a field name to the
        /// key used in data, and falls back to the field name itself. textFields lists the
        /// placeholder names to substitute in prefilled text fields.
        /// </summary>
        public void FillPdfForm(byte[] templateBytes, IEnumerable<string> textFields, Dictionary<string, string> data, Dictionary<string, string> tooltips, Stream outputStream)
        {
            PdfReader pdfReader = new PdfReader(templateBytes);
            PdfStamper pdfStamper = new PdfStamper(pdfReader, outputStream);

            foreach (var field in pdfReader.AcroFields.Fields.Keys)
            {
                try
                {
                    var fieldName = field.ToString();
                    int fieldType = pdfReader.AcroFields.GetFieldType(fieldName);
                    var tooltip = tooltips.GetValueOrDefault(fieldName) ?? fieldName;

                    if (fieldType == AcroFields.FIELD_TYPE_TEXT)
                    {
                        var fieldValue = pdfReader.AcroFields.GetField(fieldName);
                        // A blank field gets data[tooltip]. A missing key passes null to SetField.
                        if (string.IsNullOrWhiteSpace(fieldValue)) pdfStamper.AcroFields.SetField(fieldName, data.GetValueOrDefault(tooltip));
                        else
                        {
                            StringBuilder text = new StringBuilder(fieldValue);
                            foreach (var textField in textFields)
                            {
                                // Every listed placeholder is replaced in turn. Names missing from
                                // data are replaced with an empty string.
                                text.Replace("{" + textField + "}", data.GetValueOrDefault(textField).RemoveBrackets() ?? "");
                            }
                            pdfStamper.AcroFields.SetField(fieldName, text.ToString());
                        }
                    }
                    else if (fieldType == AcroFields.FIELD_TYPE_COMBO && data.TryGetValue(tooltip, out var value))
                    {
                        var comboDisplayValues = pdfReader.AcroFields.GetListOptionDisplay(fieldName);
                        // A combo value is written only if its key is present in data and the
                        // value is one of the field's display options, or if the field reports no
                        // option list.
                        if (comboDisplayValues == null || comboDisplayValues.Contains(value))
                        {
                            pdfStamper.AcroFields.SetField(fieldName, value);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure on one field is logged and skipped, so the remaining fields are
                    // still filled.
                    logger.LogError(e, "Error setting field " + field);
                }
            }

            // Flattening must be set before Close, which writes the output, so that the filled
            // fields become static page content.
            pdfStamper.FormFlattening = true;
            pdfStamper.Close();
        }

        public async Task<CsvFileData> ReadCsvDataAsync(UploadModel upload, bool throwIfNoData = false)
        {
            // The using declaration keeps the blob stream open until ReadCsv has finished parsing,
            // then disposes it when the method returns.
            using var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Uploads, upload.Id);
            var data = ReadCsv(stream);
            // With throwIfNoData set, an upload that parses to zero entries fails with
            // NoDataFoundInCsv. Otherwise an empty result is returned.
            if (throwIfNoData && data.Entries.Count < 1)
            {
                throw exception.Api(ErrorCodes.NoDataFoundInCsv);
            }

            return data;
        }

        public async Task<List<Dictionary<string, string>>> ReadCsvAsync(UploadModel upload, bool throwIfNoData = false)
        {
            var data = await ReadCsvDataAsync(upload, throwIfNoData);
            // Returns only the parsed row dictionaries from ReadCsvDataAsync, with the same
            // empty-data behaviour.
            return data.Entries;
        }
    }
}
