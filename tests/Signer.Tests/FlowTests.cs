using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Signer.Tests;

/// <summary>
/// The rules a document's flow moves by (FlowActionService, as the site's Startup registers it): who may act
/// on an action, which actions a step opens, when a rule's action is complete.
/// </summary>
public class FlowActionRulesTests : SignerHostTests
{
    private static Document document(params FlowAction[] actions)
    {
        var doc = new Document { Id = Guid.NewGuid(), Name = "contract", SignedDocument = new SignedDocument(), DocumentUsers = [] };
        foreach (var fa in actions)
        {
            fa.Id = Guid.NewGuid();
            doc.FlowActions.Add(fa);
        }
        return doc;
    }

    [Fact]
    public void AStepOpensOnlyItsUnfinishedActionsAndNamesWhoMustNowAct()
    {
        using var scope = host.Services.CreateScope();
        var flow = scope.ServiceProvider.GetRequiredService<FlowActionService>();
        var bia = new User { Id = Guid.NewGuid(), Name = "Bia", EmailAddress = "bia@example.com" };
        var done = new Approver { Step = 2, Status = ActionStatus.Completed, User = ana, UserId = ana.Id };
        var waiting = new Approver { Step = 2, Status = ActionStatus.Waiting, User = bia, UserId = bia.Id };
        var later = new Approver { Step = 3, Status = ActionStatus.Waiting, User = bia, UserId = bia.Id };
        var doc = document(done, waiting, later);

        var toNotify = flow.SetStepPending(doc, 2);

        Assert.Equal(ActionStatus.Completed, done.Status);
        Assert.Equal(ActionStatus.Pending, waiting.Status);
        Assert.Equal(ActionStatus.Waiting, later.Status);
        Assert.Equal(waiting.Id, Assert.Single(toNotify).FlowActionId);
        Assert.Empty(flow.SetStepPending(document(new Approver { Step = 1, Status = ActionStatus.Waiting, User = bia, UserId = bia.Id }), 1, disableNotifications: true));
    }

    [Fact]
    public void OnlyTheParticipantOfAPendingActionMayAct()
    {
        using var scope = host.Services.CreateScope();
        var flow = scope.ServiceProvider.GetRequiredService<FlowActionService>();
        var signer = new Melsano.Signer.Site.Entities.Signer { Status = ActionStatus.Pending, User = ana, UserId = ana.Id };

        flow.ValidateIsPendingForUser(signer, ana);
        var other = Assert.ThrowsAny<ApiException<ErrorCodes>>(() => flow.ValidateIsPendingForUser(signer, new User { Id = Guid.NewGuid() }));
        signer.Status = ActionStatus.Waiting;
        var notYet = Assert.ThrowsAny<ApiException<ErrorCodes>>(() => flow.ValidateIsPendingForUser(signer, ana));

        Assert.Equal(ErrorCodes.UserNotAllowedToSignThisDocument, other.ErrorCode);
        Assert.Equal(ErrorCodes.FlowActionIsNotPending, notYet.ErrorCode);
    }

    [Fact]
    public async Task AnApproverRuleCompletesOnceItHoldsTheApprovalsItRequires()
    {
        using var scope = host.Services.CreateScope();
        var flow = scope.ServiceProvider.GetRequiredService<FlowActionService>();
        var bia = new User { Id = Guid.NewGuid(), Name = "Bia" };
        var caio = new User { Id = Guid.NewGuid(), Name = "Caio" };
        var rule = new ApproverRule
        {
            Step = 1, Status = ActionStatus.Pending, NumberRequiredApprovers = 2,
            ApproverRuleUsers = [new() { User = ana, UserId = ana.Id }, new() { User = bia, UserId = bia.Id }, new() { User = caio, UserId = caio.Id }],
        };
        var doc = document(rule);

        await flow.CompleteAsync(doc, rule, ana, disableNotifications: true);
        Assert.Equal(ActionStatus.Pending, rule.Status);
        await flow.CompleteAsync(doc, rule, caio, disableNotifications: true);

        Assert.Equal(ActionStatus.Completed, rule.Status);
        Assert.False(rule.ApproverRuleUsers.Single(u => u.UserId == bia.Id).IsApproved);
    }
}
