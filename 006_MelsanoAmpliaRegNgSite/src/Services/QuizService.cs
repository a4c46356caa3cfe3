using System.Text.Json;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.VideoConference;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using RT.Comb;
using Melsano.Audit.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Entities = Melsano.AmpliaRegNg.Site.Entities;
using ApiFlavours = Melsano.AmpliaRegNg.Api.Flavours;

namespace Melsano.AmpliaRegNg.Site.Services;

public class QuizService
{
    private const string HolderIdentifierKeyPrefix = "HolderIdentifier.";

    private readonly IStringLocalizer<QuizService> localizer;
    private readonly ILogger<QuizService> logger;
    private readonly IFlavourService flavourService;

    public QuizService(
        IStringLocalizer<QuizService> localizer,
        ILogger<QuizService> logger,
        IFlavourService flavourService)
    {
        this.localizer = localizer;
        this.logger = logger;
        this.flavourService = flavourService;
    }

    /// <summary>
    /// Formats a holder identifier for display according to the flavour. Null or empty input is
    /// returned unchanged without looking at the flavour.
    /// </summary>
    private string formatHolderIdentifier(string? identifier)
    {
        // KantaraUma strips only a leading "CI" in any letter case, e.g. "ci12345" becomes
        // "12345". Identifiers without that prefix, and flavours other than IcpBrasil, pass
        // through unchanged.
        return string.IsNullOrEmpty(identifier) ? identifier : flavourService.Flavour switch
        {
            ApiFlavours.IcpBrasil => Util.FormatCpf(identifier),
            ApiFlavours.KantaraUma when identifier.StartsWith("CI", StringComparison.OrdinalIgnoreCase) => identifier.Substring(2),
            _ => identifier
        };
    }
}
