using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Api.Pdf;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Site.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// PDF marks: a text mark added through PdfController is written into the page of the returned PDF
/// (the PDF marker runs without the PKI SDK licence); a timestamp stamp on the default tier goes up to
/// the PKI SDK, which refuses.
/// </summary>
public class PdfJobTests : TelreToHostTests
{
    protected override string[] Settings => ["--Timestamp:Tiers:0:Name=Default", "--Timestamp:Providers:0:Name=Local", "--Timestamp:Providers:0:Url=http://127.0.0.1:9/tsp", "--Timestamp:MaxTryCount=1"];

    [Fact]
    public async Task Text_mark_is_written_into_the_returned_pdf()
    {
        using var scope = host.Services.CreateScope();
        var pdf = controller<PdfController>(scope);

        var marked = await pdf.AddMarks(new PdfAddMarksRequest
        {
            File = new FileModel { Content = onePagePdf(), MimeType = "application/pdf" },
            MeasurementUnits = PadesMeasurementUnits.Centimeters,
            Marks = [new PdfMarkModel
            {
                Container = new PadesVisualRectangleModel { Left = 1, Bottom = 1, Width = 8, Height = 2 },
                PageOption = PdfMarkPageOptions.AllPages,
                Elements = [new PdfMarkElementModel { ElementType = PdfMarkElementType.Text, RelativeContainer = new() { Left = 0, Top = 0, Width = 8, Height = 2 }, TextSections = [new PdfTextSectionModel { Text = "MARKED-COPY", FontSize = 10 }] }],
            }],
        });

        // the mark is a form placed 1 cm from the page's lower left corner, holding the text
        var reader = new iTextSharp.text.pdf.PdfReader(marked.File.Content);
        Assert.Contains("1 0 0 1 28.35 28.35 cm /Xi0 Do", System.Text.Encoding.Latin1.GetString(reader.GetPageContent(1)));
        var xobjects = reader.GetPageN(1).GetAsDict(iTextSharp.text.pdf.PdfName.Resources).GetAsDict(iTextSharp.text.pdf.PdfName.Xobject);
        var form = (iTextSharp.text.pdf.PrStream)iTextSharp.text.pdf.PdfReader.GetPdfObject(xobjects.Get(new iTextSharp.text.pdf.PdfName("Xi0")));
        Assert.Contains("(MARKED-COPY)Tj", System.Text.Encoding.Latin1.GetString(iTextSharp.text.pdf.PdfReader.GetStreamBytes(form)));
    }

    [Fact]
    public async Task Stamp_stops_at_the_pki_sdk_licence()
    {
        using var scope = host.Services.CreateScope();
        var pdf = controller<PdfController>(scope);

        // the default tier's requester is set up; opening the PDF for the stamp is refused
        await Assert.ThrowsAsync<Melsano.Pki.LicenseException>(() => pdf.AddStamp(new StampPdfRequest { File = new FileReferenceModel { Content = onePagePdf() } }));
    }

    private static byte[] onePagePdf()
    {
        using var output = new MemoryStream();
        var document = new iTextSharp.text.Document();
        iTextSharp.text.pdf.PdfWriter.GetInstance(document, output);
        document.Open();
        document.Add(new iTextSharp.text.Paragraph("contract"));
        document.Close();
        return output.ToArray();
    }
}
