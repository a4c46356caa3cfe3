/*
 * Checks an access code against every user found in the document's flow actions: direct signers,
 * approvers, and the users of approver rules and sign rules. No signed-in user is needed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Services.DocumentAccessValidationHandlers.Handlers;

public class IdentifierAccessHandler : IDocumentAccessValidationHandler
{
    public bool RequiresAccessCode => true;

    public Task<bool> ValidateAsync(Document document, User? currentUser, string? code)
    {
        var users = document.FlowActions
            .OfType<Entities.Signer>()
            .Select(signer => signer.User)
            .ToList();

        var approvers = document.FlowActions
            .OfType<Approver>()
            .Select(approver => approver.User)
            .ToList();

        var approverRulesUsers = document.FlowActions
            .OfType<ApproverRule>()
            .SelectMany(approverRule => approverRule.ApproverRuleUsers
                .Select(ar => ar.User))
            .ToList();

        var signerRulesUsers = document.FlowActions
            .OfType<SignRule>()
            .SelectMany(signerRule => signerRule.SignRuleUsers
                .Select(sr => sr.User))
            .ToList();

        users.AddRange(approvers);
        users.AddRange(approverRulesUsers);
        users.AddRange(signerRulesUsers);

        // The code is assumed non-null because this handler declares that it requires one. Only
        // the code is passed through RemovePunctuation, so stored identifiers match only if they
        // are already in that form.
        string normalizedAccessCode = EngineUtil.RemovePunctuation(code!);

        // Matches on a user's main Identifier or on any non-deleted extra identifier, using exact
        // case-sensitive equality. A user who appears in several roles is listed more than once,
        // which does not change the result.
        return Task.FromResult(users
            .Exists(participant => participant.Identifier == normalizedAccessCode ||
                                   participant.Identifiers.Any(identifier =>
                                       identifier.IsDeleted == false &&
                                       identifier.Value == normalizedAccessCode)));
    }
}
