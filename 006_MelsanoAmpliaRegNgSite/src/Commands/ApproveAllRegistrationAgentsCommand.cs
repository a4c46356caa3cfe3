/*
 * Approves, from the command line, every registration agent whose stored status code differs from
 * the encoded Approved status. BatchCommand supplies the loop: GetQuery picks the rows, and
 * RunEntryAsync runs once per row. Each row is handed to RegistrationAgentService as an Approve
 * action. The constructor switches off the batch save strategy.
 */
using Microsoft.EntityFrameworkCore;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Commands;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("approve-all-registration-agents", "Approve all registration agents command")]
public class ApproveAllRegistrationAgentsCommand : BatchCommand<RegistrationAgent>
{
    private readonly RegistrationAgentService registrationAgentService;
    public ApproveAllRegistrationAgentsCommand(AppDbContext dbContext, RegistrationAgentService registrationAgentService) : base(dbContext)
    {
        this.registrationAgentService = registrationAgentService;
        // With SaveChangesStrategies.DoNothing, the batch base is not asked to save. Each approval
        // goes through RegistrationAgentService instead.
        this.CommonArgs.SaveChangesStrategy = SaveChangesStrategies.DoNothing;
    }

    /// <summary>
    /// Every registration agent not yet approved, with the user and authority its approval updates.
    /// </summary>
    protected override IQueryable<RegistrationAgent> GetQuery() => DbContext.RegistrationAgents.Include(ra => ra.User).Include(ra => ra.RegistrationAuthority).Where(ra => ra.StatusCode != approvedCode);

    /// <summary>
    /// Computed once when the type initializes, then compared against the StatusCode column on
    /// every query.
    /// </summary>
    private static readonly string approvedCode = Melsano.Spa.Engine.EnumEncoding.GetCode(RegistrationAgentStatus.Approved);

    /// <summary>
    /// Builds an Approve request with a fixed reason and passes it, with the loaded agent, to
    /// CreateRegistrationAgentActionAsync.
    /// </summary>
    protected override async Task RunEntryAsync(RegistrationAgent registrationAgent)
    {
        var registrationAgentActionDto = new RegistrationAgentActionRequest
        {
            Type = RegistrationAgentActionTypes.Approve,
            Reason = "Approved registration agent through command line"
        };

        await registrationAgentService.CreateRegistrationAgentActionAsync(registrationAgent, registrationAgentActionDto);
    }
}
