/*
 * Builds an identity-check quiz from a holder's stored data. Each question text comes from the
 * localizer and each answer from a holder field. The identifier is formatted for the current
 * flavour, and its first and last three characters become two more questions.
 */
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

    private string formatHolderIdentifier(string? identifier)
    {
        // IcpBrasil formats the identifier through Util.FormatCpf. KantaraUma strips a leading
        // "CI" in any case, so "ci1234567" becomes "1234567". A null or empty identifier is
        // returned unchanged.
        return string.IsNullOrEmpty(identifier) ? identifier : flavourService.Flavour switch
        {
            ApiFlavours.IcpBrasil => Util.FormatCpf(identifier),
            ApiFlavours.KantaraUma when identifier.StartsWith("CI", StringComparison.OrdinalIgnoreCase) => identifier.Substring(2),
            _ => identifier
        };
    }

    /// <summary>
    /// Picks up to count questions at random from the holder's own data, each with the answer the
    /// agent expects to hear.
    /// </summary>
    public List<QuizItem> GetRandomQuiz(Entities.Holder holder, int count)
    {
        var identifier = formatHolderIdentifier(holder.Identifier);
        var items = new List<QuizItem>
        {
            new QuizItem { Question = localizer["BirthDate"], Answer = holder.BirthDate.ToString("d") },
            new QuizItem { Question = localizer["ZipCode"], Answer = holder.ZipCode },
            new QuizItem { Question = localizer["City"], Answer = holder.City },
            new QuizItem { Question = localizer["Street"], Answer = holder.Street },
            new QuizItem { Question = localizer["Phone"], Answer = holder.Phone },
            new QuizItem { Question = localizer["EmailAddress"], Answer = holder.EmailAddress },
        };
        // The substrings come from the formatted identifier, so "1234567" gives "123" and "567". A
        // three-character identifier gives the same answer to both questions.
        if (!string.IsNullOrEmpty(identifier) && identifier.Length >= 3)
        {
            items.Add(new QuizItem { Question = localizer[HolderIdentifierKeyPrefix + FlavourQuizCodes.FirstCpfDigits], Answer = identifier.Substring(0, 3) });
            items.Add(new QuizItem { Question = localizer[HolderIdentifierKeyPrefix + FlavourQuizCodes.LastCpfDigits], Answer = identifier.Substring(identifier.Length - 3) });
        }
        // Empty answers are dropped before shuffling, so fewer than count items may come back.
        // Ordering by Random.Shared.Next() shuffles the list, and a count of zero or less gives an
        // empty list.
        return items.Where(i => !string.IsNullOrEmpty(i.Answer)).OrderBy(_ => Random.Shared.Next()).Take(count).ToList();
    }
}
