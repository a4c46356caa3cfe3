/*
 * Serves PAdES visual positioning presets to anonymous callers. Each route builds its preset
 * through the PKI library and converts it to the API model. The result is kept in the memory cache
 * under a key made from the route name and its parameters, with a sliding expiration taken from
 * configuration. Repeated requests with the same parameters therefore reuse the converted model
 * instead of building it again.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Melsano.Pki.Pades;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Services;
using Microsoft.AspNetCore.Mvc;
using Melsano.TelreTo.Api.PadesSignature;
using PadesMeasurementUnits = Melsano.Pki.Pades.PadesMeasurementUnits;
using AutoPositioningHorizontalDirections = Melsano.Pki.Pades.AutoPositioningHorizontalDirections;
using AutoPositioningVerticalDirections = Melsano.Pki.Pades.AutoPositioningVerticalDirections;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// Controller which serves info about PAdES visual positioning options
/// </summary>
[DocumentedApi]
[Route("Api/PadesVisualPositioningPresets")]
[AllowAnonymous]
public class PadesVisualPositioningPresetsController : ControllerBase
{
    private readonly PkiModelConverter pmc;
    private readonly IMemoryCache memoryCache;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;

    /// <summary>
    /// Create a controller instance
    /// </summary>
    public PadesVisualPositioningPresetsController(
        PkiModelConverter pmc,
        IMemoryCache memoryCache,
        IOptions<AppGeneralConfig> appGeneralConfig)
    {
        this.pmc = pmc;
        this.memoryCache = memoryCache;
        this.appGeneralConfig = appGeneralConfig;
    }

    /// <summary>
    /// Come up with a footnote for the given page and number of rows
    /// </summary>
    [HttpGet("Footnote")]
    public PadesVisualPositioningModel GetFootnote(int pageNumber = -1, int rows = 1)
    {
        // The factory runs only when the key is missing. With the defaults the key is
        // Footnote:-1:1, and every distinct page number and row count given in the query gets its
        // own entry.
        return memoryCache.GetOrCreate(
            $"Footnote:{pageNumber}:{rows}",
            entry =>
            {
                // A sliding expiration is renewed on each hit, so an entry lives until it has gone
                // unused for the configured duration.
                entry.SetSlidingExpiration(appGeneralConfig.Value.PadesPresetCacheDuration);
                return pmc.ToModel(PadesVisualAutoPositioning.GetFootnote(pageNumber, rows));
            });
    }

    /// <summary>
    /// Come up with a bottom up footnote for the given page
    /// </summary>
    [HttpGet("FootnoteBottomUp")]
    public PadesVisualPositioningModel GetFootnoteBottomUp(int pageNumber = -1)
    {
        // This preset takes no row count, so the key holds only the page number.
        return memoryCache.GetOrCreate(
            $"FootnoteBottomUp:{pageNumber}",
            entry =>
            {
                entry.SetSlidingExpiration(appGeneralConfig.Value.PadesPresetCacheDuration);
                // Layout in centimeters: a container whose left, right, bottom and top values are
                // all 1, signature rectangles of 4.2 by 1.8, and 0.3 between rows. Rectangles are
                // placed left to right, with rows stacked from the bottom up.
                return pmc.ToModel(new PadesVisualAutoPositioning()
                {
                    MeasurementUnits = PadesMeasurementUnits.Centimeters,
                    Container = new PadesVisualRectangle
                    {
                        Left = 1,
                        Right = 1,
                        Bottom = 1,
                        Top = 1,
                    },
                    RowSpacing = 0.3,
                    SignatureRectangleSize = new PadesSize(4.2, 1.8),
                    HorizontalDirection = AutoPositioningHorizontalDirections.LeftToRight,
                    VerticalDirection = AutoPositioningVerticalDirections.BottomUp,
                    PageNumber = pageNumber,
                });
            });
    }

    /// <summary>
    /// Come up with a new page positioning
    /// </summary>
    [HttpGet("NewPage")]
    public PadesVisualPositioningModel GetNewPage()
    {
        // With no parameters the key is constant, so all callers share one cached entry.
        return memoryCache.GetOrCreate(
            $"NewPage",
            entry =>
            {
                entry.SetSlidingExpiration(appGeneralConfig.Value.PadesPresetCacheDuration);
                return pmc.ToModel(PadesVisualAutoPositioning.GetNewPage());
            });
    }
}
