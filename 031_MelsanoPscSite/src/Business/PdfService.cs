/*
 * Fills the PIN/PUK card PDF form template for the current UI language with card and certificate
 * values, and writes a flattened copy to the given stream.
 */
using iTextSharp.text.pdf;
using Melsano.Amplia.Client;
using Melsano.Psc.Api.Notifications;
using Melsano.Psc.Site.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Business;

public class PdfService(IOptions<PinPukCardPdfFormConfig> pinPukCardPdfFormConfig, ICustomizableAssetLoader customizableAssetLoader)
{
    private readonly IOptions<PinPukCardPdfFormConfig> pinPukCardPdfFormConfig = pinPukCardPdfFormConfig;
    private readonly ICustomizableAssetLoader customizableAssetLoader = customizableAssetLoader;

    public async Task GeneratePinPukCardAsync(Stream outputStream, PinPukCardData cardData, CertificateInformation information)
    {
        (byte[] content, _) = await customizableAssetLoader.GetRequiredAssetAsync($"pin-puk-card-{Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName}.pdf");
        var reader = new PdfReader(content);
        var stamper = new PdfStamper(reader, outputStream);

        // Keys are the form field names from configuration. If two configured names are equal, the
        // dictionary initializer throws ArgumentException.
        var values = new Dictionary<string, string>
        {
            { pinPukCardPdfFormConfig.Value.OrderNumberFieldName, cardData.FormattedOrderNumber },
            { pinPukCardPdfFormConfig.Value.EmailFieldName, information.EmailAddress },
            { pinPukCardPdfFormConfig.Value.PinFieldName, cardData.Pin },
            { pinPukCardPdfFormConfig.Value.PukFieldName, cardData.Puk },
            { pinPukCardPdfFormConfig.Value.IssueSecretFieldName, cardData.IssueSecret1 },
            { pinPukCardPdfFormConfig.Value.ValidityEndFieldName, information.ValidityEnd.Date.ToString(pinPukCardPdfFormConfig.Value.ValidityEndFormat) },
        };

        foreach (var key in values.Keys)
        {
            stamper.AcroFields.SetField(key, values[key]);
        }

        // Flattening turns the filled fields into static page content, so the PIN and PUK can no
        // longer be edited as form fields.
        stamper.FormFlattening = true;
        stamper.Close();
    }
}
