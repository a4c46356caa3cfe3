/*
 * Signs PDFs by driving the PDF handler step by step. It opens the PDF, names the field, creates
 * the signature dictionary, sets the date and appearance, gives out the byte-range stream, and
 * takes back a CMS built over that stream with BouncyCastle. The result is read with iTextSharp,
 * whose verifier checks the signature, what it covers and its widget rectangle. It is also read by
 * the handler itself, which lists revisions, cross references, pages and annotations. Further
 * cases show that one changed byte breaks verification, and that the transfer data kept between
 * steps survives encoding.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Pki.Pades.Valdeza;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Pki.Tests;

/// <summary>
/// PAdES: PadesSigner and PadesSignature stop at the licence check; the PDF handler behind them
/// (signature dictionary, byte range, signed revision, cross references) is run for real, with the
/// CMS made here and checked by the PDF library's own verifier.
/// </summary>
public class PadesTests
{
    [Fact]
    public void PadesSignerAndSignatureStopAtLicenceCheck()
    {
        // Both the signer's constructor and opening a signature throw before any PDF work is done.
        Assert.Throws<LicenseException>(() => new PadesSigner());
        Assert.Throws<LicenseException>(() => PadesSignature.Open(NewPdf()));
    }

    [Fact]
    public void PdfSignedThroughTheHandlerVerifies()
    {
        var signed = Sign(NewPdf(), "Signature1");

        var reader = new PdfReader(signed);
        var name = Assert.Single(reader.AcroFields.GetSignatureNames());
        Assert.Equal("Signature1", name);
        // The byte range must span the whole file apart from the signature's contents.
        Assert.True(reader.AcroFields.SignatureCoversWholeDocument(name));
        Assert.True(reader.AcroFields.VerifySignature(name).Verify());

        // the signed revision is appended: the revision reader sees the objects of both revisions
        var handler = new ValdezaPdfHandler();
        handler.SetPdf(signed, false, true);
        var xrefs = handler.GetPdfXReferences();
        // At least one key maps to more than one reference, as an object written in both
        // revisions.
        Assert.Contains(xrefs.Values, refs => refs.Count > 1);
        // Every object was found at a positive byte offset in the file.
        Assert.All(handler.GetPdfObjects(), o => Assert.True(o.Offset > 0));
    }

    [Fact]
    public void RevisionsOfAPdfWithCrossReferenceStreamsAreRead()
    {
        var handler = new ValdezaPdfHandler();
        // Two pages with full compression give a PDF whose cross references are streams.
        handler.SetPdf(Sign(NewPdf(2, fullCompression: true), "Signature1"), false, true);

        var references = handler.GetPdfXReferences().Values.SelectMany(r => r).ToList();
        // At least one reference came from a stream and was resolved to its object.
        Assert.Contains(references, r => r.IsFromStream && r.PdfObject != null);
        // One entry for each page of the two-page PDF.
        Assert.Equal(2, handler.GetPagesRevisionsDictionary().Count);
    }

    [Fact]
    public void TamperedSignedPdfFailsVerification()
    {
        var signed = Sign(NewPdf(), "Signature1");
        // The first stream keyword marks where the first stream begins, and ten bytes on is past
        // the keyword and its line break.
        var content = System.Text.Encoding.ASCII.GetString(signed).IndexOf("stream", StringComparison.Ordinal) + 10;
        signed[content] ^= 0x01; // a byte of the page's content stream, inside the signed range
        var reader = new PdfReader(signed);
        // The digest in the CMS no longer matches the changed bytes, so Verify returns false.
        Assert.False(reader.AcroFields.VerifySignature("Signature1").Verify());
    }

    [Fact]
    public void TransferDataCarriesThePreparedPdfBetweenTheSteps()
    {
        var prepared = System.Text.Encoding.ASCII.GetBytes("%PDF-1.7 <0000> rest");
        // Segments are offset and length: bytes 0 to 8 are %PDF-1.7 with its space, and bytes 15
        // to 19 are the space and rest after <0000>.
        var range = new List<BufferSegment> { new BufferSegment(0, 9), new BufferSegment(15, 5) };
        var data = new PadesTransferData(null, new byte[] { 1, 2 }, "Signature1", new MemoryStream(prepared), 4096,
            new byte[] { 3 }, PadesCertificationLevel.CertifiedFormFilling, range, true);

        // Encode followed by GetInstance round-trips the transfer data.
        var decoded = PadesTransferData.GetInstance(data.Encode());

        // Version is not passed in; the type sets it to 5 itself.
        Assert.Equal(5, decoded.Version);
        Assert.Equal("Signature1", decoded.SignatureFieldName);
        Assert.Equal(4096, decoded.CmsLength);
        Assert.Equal(PadesCertificationLevel.CertifiedFormFilling, decoded.CertificationLevel);
        Assert.True(decoded.HasDss);
        // The range stream joins the two segments and leaves out <0000>, so the two spaces meet.
        Assert.Equal("%PDF-1.7  rest", System.Text.Encoding.ASCII.GetString(decoded.GetRangeStream().ToArray()));
    }

    /// <summary>
    /// Makes a PDF with the given number of pages, one paragraph each. Full compression is set
    /// before the document opens.
    /// </summary>
    internal static byte[] NewPdf(int pages = 1, bool fullCompression = false)
    {
        using var ms = new MemoryStream();
        var doc = new Document();
        var writer = PdfWriter.GetInstance(doc, ms);
        if (fullCompression)
        {
            writer.SetFullCompression();
        }
        doc.Open();
        for (var i = 0; i < pages; i++)
        {
            doc.NewPage();
            doc.Add(new Paragraph("Hello PAdES"));
        }
        doc.Close();
        return ms.ToArray();
    }

    [Fact]
    public void VisibleSignatureIsDrawnInItsRectangle()
    {
        var representation = new PadesVisualRepresentation2
        {
            Text = new PadesVisualText { CustomText = "Signed by Pades Test Signer", FontSize = 10 },
            Position = new PadesVisualManualPositioning
            {
                PageNumber = 1,
                MeasurementUnits = PadesMeasurementUnits.PdfPoints,
                SignatureRectangle = new PadesVisualRectangle { Left = 50, Bottom = 50, Width = 200, Height = 60 },
            },
        };
        var pdf = NewPdf();
        var signed = Sign(pdf, "Signature1", representation);
        var reader = new PdfReader(signed);

        Assert.True(reader.AcroFields.VerifySignature("Signature1").Verify());
        var widget = reader.AcroFields.GetFieldItem("Signature1").GetWidget(0);
        var rect = PdfReader.GetNormalizedRectangle(widget.GetAsArray(PdfName.Rect));
        // Right is Left plus Width, 50 + 200 = 250, and Top is Bottom plus Height, 50 + 60 = 110.
        Assert.Equal(new[] { 50f, 50f, 250f, 110f }, new[] { rect.Left, rect.Bottom, rect.Right, rect.Top });
        // An appearance dictionary shows the signature was drawn.
        Assert.NotNull(widget.GetAsDict(PdfName.Ap));

        // the revision reader finds the signature's annotation in the appended revision
        var handler = new ValdezaPdfHandler();
        handler.SetPdf(signed, false, true);
        var annotation = Assert.Single(handler.GetAnnotations(), a => a.IsSignature);
        Assert.Equal("Signature1", annotation.SignatureFieldname);
        // The annotation starts at or after the end of the unsigned PDF, so it sits in the
        // appended revision.
        Assert.True(annotation.Offset >= pdf.Length);
    }

    /// <summary>
    /// Signs a PDF through the handler with a new self-signed RSA certificate, with an optional
    /// visible signature. The steps run in this order, and the CMS is built from the range stream
    /// before Finalize takes it.
    /// </summary>
    internal static byte[] Sign(byte[] pdf, string fieldName, PadesVisualRepresentation2 representation = null)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Pades Test Signer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));

        var handler = new ValdezaPdfHandler();
        handler.SetPdf(pdf);
        handler.SetSignatureFieldName(fieldName);
        // The adbe.pkcs7.detached subfilter means the CMS carries a detached signature over the
        // byte range.
        handler.CreateSignatureDictionary(PadesFilters.AdobePPKLite, PadesSubFilters.AdbePkcs7Detached);
        handler.SetSigningDateM(DateTimeOffset.Now);
        handler.SetVisibleSignature(representation, DateTimeOffset.Now);
        byte[] toSign;
        // The range stream holds the bytes the signature covers. They are copied out so the CMS
        // can be built over them.
        using (var range = handler.GenarateRangeStream(8192))
        using (var copy = new MemoryStream())
        {
            range.CopyTo(copy);
            toSign = copy.ToArray();
        }

        var generator = new CmsSignedDataGenerator();
        // The signer's certificate is made by .NET and its key is converted for BouncyCastle.
        generator.AddSigner(DotNetUtilities.GetRsaKeyPair(rsa).Private, DotNetUtilities.FromX509Certificate(cert), CmsSignedGenerator.DigestSha256);
        generator.AddCertificates(Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(new[] { DotNetUtilities.FromX509Certificate(cert) }));
        // false leaves the content out of the CMS, as the detached subfilter requires.
        var cms = generator.Generate(new CmsProcessableByteArray(toSign), false).GetEncoded();

        // Finalize writes the CMS into the signature's contents, after which the signed PDF is
        // read out.
        handler.Finalize(cms);
        return handler.GetSignedPdfStream().ToArray();
    }
}
