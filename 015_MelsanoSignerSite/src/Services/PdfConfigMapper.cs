/*
 * Maps PDF settings to their API model. The default PDF/A profile is converted by name: its text
 * is parsed case-sensitively into PdfAProfile and becomes null when no member matches.
 */
using System;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Settings;
using Melsano.Signer.Site.Configuration;

namespace Melsano.Signer.Site.Services;

public static class PdfConfigMapper
{
    public static PdfConfigModel ToModel(PdfConfig config)
    {
        return new PdfConfigModel
        {
            PdfAConversionEnabled = config.PdfAConversionEnabled,
            DefaultPdfAProfile = Enum.TryParse<PdfAProfile>(config.DefaultPdfAProfile.ToString(), out var profile)
                ? profile
                : null,
        };
    }
}
