/*
 * Decides whether an access code opens a document. It gathers the users tied to the document's
 * flow actions (direct signers, approvers, and the users listed under approver rules and sign
 * rules) into one list, then checks whether any has an Identifier equal to the code with its
 * punctuation removed.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Approver = Melsano.Signer.Site.Entities.Approver;
using ApproverRule = Melsano.Signer.Site.Entities.ApproverRule;
using Signer = Melsano.Signer.Site.Entities.Signer;
using SignRule = Melsano.Signer.Site.Entities.SignRule;

namespace Melsano.Signer.Site.Services.DocumentAccessValidationHandlers
{
    public class IdentifierAccessHandler : IDocumentAccessValidationHandler
    {
        public DocumentAccessValidationType Type => DocumentAccessValidationType.Identifier;

        public bool ValidateCode(Document document, string code)
        {
            // Signers seed a mutable List so the other user groups can be appended with AddRange
            // and then searched with List.Exists.
            var participants = document
                .FlowActions
                .OfType<Melsano.Signer.Site.Entities.Signer>()
                .Select(signer => signer.User)
                .ToList();
            var approvers = document
                .FlowActions
                .OfType<Approver>()
                .Select(approver => approver.User)
                .ToList();
            var approversByRule = document
                .FlowActions
                .OfType<ApproverRule>()
                .SelectMany(approverRule => approverRule.ApproverRuleUsers.Select(ar => ar.User))
                .ToList();
            var signersByRule = document
                .FlowActions
                .OfType<SignRule>()
                .SelectMany(signerRule => signerRule.SignRuleUsers.Select(sr => sr.User))
                .ToList();
            participants.AddRange(approvers);
            participants.AddRange(approversByRule);
            participants.AddRange(signersByRule);
            // Only the incoming code is normalized; stored Identifier values are compared as they
            // are, with case-sensitive string equality.
            var normalizedAccessCode = EngineUtil.RemovePunctuation(code);
            // A document with no matching flow actions yields an empty list, so every code is
            // rejected.
            return participants.Exists(participant => participant.Identifier == normalizedAccessCode);
        }
    }
}
