/*
 * Copies PDF settings into a PdfConfigModel and converts the default profile to PdfAProfile by its
 * name.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Site.Configuration;
using System;

namespace Melsano.Signer.Site.Services;

public static class PdfConfigMapper
{
    /// <summary>
    /// If TryParse cannot match the profile's ToString text, the model gets null instead of an
    /// exception.
    /// </summary>
    public static PdfConfigModel ToModel(PdfConfig config) => new()
    {
        PdfAConversionEnabled = config.PdfAConversionEnabled,
        DefaultPdfAProfile    = Enum.TryParse<PdfAProfile>(config.DefaultPdfAProfile.ToString(), out var p) ? p : null
    };
}
