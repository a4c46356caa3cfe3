/*
 * Rebuilds RegistrationAgentReportTransactions for every registration agent from its stored change
 * events. Each event type is mapped to a report type, and the events and existing transactions of
 * the agent are loaded without tracking. For each report type, the code counts the transactions
 * that already exist and adds one new transaction for each event beyond that count, using the
 * event's date. With the certificate flag, only certificate changes are considered. Running the
 * command again adds nothing for a type whose transaction count already equals its event count.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using RT.Comb;
using System.Linq;

namespace Melsano.AmpliaRegNg.Site.Commands;

/// <summary>
/// Fill the table of RegistrationAgentReportTransactions based on past events for old registration agents
/// </summary>
[Command("fill-registration-agent-report-transactions", "Fill RegistrationAgentReportTransactions for old registration agents based on past events, optional args --batchsize X --logfrequency Y")]
public class FillRegistrationAgentReportTransactionsCommand : BatchCommand<RegistrationAgent>
{
    /// <summary>
    /// Flag that limits the backfill to certificate change events.
    /// </summary>
    private const string CertificateChangedOnlyArgument = "--certificate-changed-only";

    // Mapped to the generic RA event type
    private static readonly Dictionary<EventTypes, RegistrationAgentReportEventTypes> eventTypeMap = new()
    {
        { EventTypes.RegistrationAgentConfigurationChanged, RegistrationAgentReportEventTypes.Configuration },
        { EventTypes.RegistrationAgentModulesChanged, RegistrationAgentReportEventTypes.Module },
        { EventTypes.RegistrationAgentInstructorChanged, RegistrationAgentReportEventTypes.Instructor },
        { EventTypes.RegistrationAgentCertificateChanged, RegistrationAgentReportEventTypes.Certificate },
    };

    private static readonly string registrationAgentEntityTypeCode = EnumEncoding.GetCode(EntityTypes.RegistrationAgent);

    private readonly ICombProvider combProvider;

    /// <param name="dbContext"></param> 
    /// <param name="combProvider"></param>
    public FillRegistrationAgentReportTransactionsCommand(AppDbContext dbContext, ICombProvider combProvider) : base(dbContext)
    {
        this.combProvider = combProvider;
        // Registering the flag as an accepted extra argument lets the command take it on the
        // command line.
        AcceptedExtraArgs =
        [
            new AcceptedExtraArgument{ Argument = CertificateChangedOnlyArgument },
        ];
    }

    protected override IQueryable<RegistrationAgent> GetQuery() => DbContext.RegistrationAgents;

    protected override async Task RunEntryAsync(RegistrationAgent registrationAgent)
    {
        // The codes come from the same map that is used for grouping below, so every loaded event
        // has a key in that map.
        var eventTypeCodes = getEventTypeCodes();

        var events = await DbContext.Events
            .AsNoTracking()
            .Where(e => e.EntityTypeCode == registrationAgentEntityTypeCode && e.EntityId == registrationAgent.Id && eventTypeCodes.Contains(e.TypeCode))
            .ToListAsync();

        // Loads the agent's transactions of every report type. Only the types that have loaded
        // events are compared below.
        var existingTransactions = await DbContext.RegistrationAgentReportTransactions
            .AsNoTracking()
            .Where(t => t.RegistrationAgentId == registrationAgent.Id)
            .ToListAsync();

        // Counts transactions per report type, for example Module to 2. The Type value is read
        // with the null-forgiving operator.
        var existingReportEventsCount = existingTransactions.GroupBy(t => t.Type!.Value).ToDictionary(g => g.Key, g => g.Count());

        foreach (var modificationGroup in events.GroupBy(e => getEventTypeMap()[e.Type]))
        {
            var modificationType = modificationGroup.Key;
            var count = existingReportEventsCount.GetValueOrDefault(modificationType);

            // We take the LeastRecent and skip the 'count' ones that should already exist
            var lateEvents = modificationGroup.OrderBy(e => e.Date).SkipLast(count);

            // Example: with 5 Module events and 2 existing Module transactions, SkipLast(2) leaves
            // the 3 oldest events, so 3 transactions are added. If the count is equal to or higher
            // than the number of events, nothing is added.
            foreach (var lateEvent in lateEvents)
            {
                // Each new transaction takes its date from the event it stands for.
                DbContext.RegistrationAgentReportTransactions.Add(new RegistrationAgentReportTransaction
                {
                    Id = combProvider.Create(),
                    RegistrationAgentId = registrationAgent.Id,
                    Type = modificationType,
                    Date = lateEvent.Date,
                });
            }
        }
    }

    /// <summary>
    /// Returns a new map with only the certificate entry when the flag was passed, and the full
    /// static map otherwise.
    /// </summary>
    private Dictionary<EventTypes, RegistrationAgentReportEventTypes> getEventTypeMap()
    {
        if (ExtraArgs.Any(ea => ea.Argument == CertificateChangedOnlyArgument))
        {
            return new Dictionary<EventTypes, RegistrationAgentReportEventTypes>
            {
                { EventTypes.RegistrationAgentCertificateChanged, RegistrationAgentReportEventTypes.Certificate },
            };
        }
        return eventTypeMap;
    }

    /// <summary>
    /// Turns the map's event types into the stored type codes that are matched against
    /// Events.TypeCode.
    /// </summary>
    private List<string> getEventTypeCodes()
        => getEventTypeMap().Keys.Select(EnumEncoding.GetCode).ToList();
}
