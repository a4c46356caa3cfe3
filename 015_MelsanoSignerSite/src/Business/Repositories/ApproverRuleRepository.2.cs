/*
 * Creates and edits approver rules, which are flow actions whose members are held as
 * ApproverRuleUser rows. Create builds one ApproverRule per model, with ids from the COMB provider
 * and timestamps from ITimeService. It delegates pre-positioned marks to DocumentMarkRepository
 * and member rows to ApproverRuleUserRepository, then attaches the rules to the context and to the
 * document. AddUser and RemoveUser change one member by updating the rule's ApproverRuleUsers
 * collection and the DbContext together, so that the loaded graph and the pending database changes
 * stay in step.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;

public class ApproverRuleRepository
{
    private readonly AppDbContext dbContext;
    private readonly ApproverRuleUserRepository approverRuleUserRepository;
    private readonly ExceptionBuilder exception;
    private readonly DocumentMarkRepository documentMarkRepository;
    private readonly ICombProvider combProvider;
    private readonly ITimeService timeService;

    public ApproverRuleRepository(
        AppDbContext dbContext,
        ApproverRuleUserRepository approverRuleUserRepository,
        ExceptionBuilder exception,
        DocumentMarkRepository documentMarkRepository,
        ICombProvider combProvider,
        ITimeService timeService)
    {
        this.dbContext = dbContext;
        this.approverRuleUserRepository = approverRuleUserRepository;
        this.exception = exception;
        this.documentMarkRepository = documentMarkRepository;
        this.combProvider = combProvider;
        this.timeService = timeService;
    }

    /// <summary>
    /// Related collections are not included, so ApproverRuleUsers and DocumentMarks are only
    /// present if loaded elsewhere.
    /// </summary>
    public async Task<ApproverRule> SelectByIdAsync(Guid id)
    {
        var approverRule = await dbContext.ApproverRules
                .FirstOrDefaultAsync(ar => ar.Id == id);

        if (approverRule == null)
            throw exception.Api(ErrorCodes.ApproverRuleNotFound, with.Value(id));

        return approverRule;
    }

    /// <summary>
    /// usersDict must contain every user referenced by the rule members, because
    /// ApproverRuleUserRepository.Create indexes it directly.
    /// </summary>
    public void Create(Document doc, IEnumerable<FlowActionCreateModel> approverRules, Dictionary<Guid, User> usersDict)
    {
        // ToList materializes the projection once. A deferred query would rerun the lambda on
        // every enumeration, creating new ids and duplicate member and mark rows each time.
        // NumberRequiredApprovers defaults to 1 when the model gives no count, and
        // AllowRuleFlowToContinueIfRefused defaults to false.
        var approverRuleEntities = approverRules.Select((approverRule) => new ApproverRule
        {
            Id = combProvider.Create(),
            RuleName = approverRule.RuleName,
            Status = ActionStatus.Created,
            Step = approverRule.Step,
            CreationDate = timeService.GetDateNow(),
            UpdateDate = timeService.GetDateNow(),
            NumberRequiredApprovers = approverRule.NumberRequiredActions ?? 1,
            DocumentMarks = documentMarkRepository.CreatePrePositioned(doc.Id, approverRule.PrePositionedMarks),
            Title = approverRule.Title,
            ApproverRuleUsers = approverRuleUserRepository.Create(approverRule.RuleUsers, usersDict),
            SignatureInitialsMode = approverRule.SignatureInitialsMode ?? SignatureInitialsModes.Required,
            AllowRuleFlowToContinueIfRefused = approverRule.AllowRuleFlowToContinueIfRefused ?? false,
            DisableRefusal = approverRule.DisableRefusal,
            NotificationLanguage = approverRule.NotificationLanguage,
        }).ToList();
        // The same list instances go to the context and to doc.FlowActions, so both refer to the
        // same tracked entities.
        dbContext.ApproverRules.AddRangeAsync(approverRuleEntities);
        doc.FlowActions.AddRange(approverRuleEntities);
    }

    /// <summary>
    /// Both ApproverRuleId and the ApproverRule navigation are set, so the new member is linked
    /// whether it is read through the entity or through the foreign key. As in Create, EmailAddress
    /// is kept only when newUser's email differs from the user's stored one.
    /// </summary>
    public ApproverRuleUser AddUser(ApproverRule approverRule, User user, ParticipantUserModel newUser)
    {
        var approverRuleUser = new ApproverRuleUser
        {
            Id = combProvider.Create(),
            ApproverRuleId = approverRule.Id,
            ApproverRule = approverRule,
            UserId = user.Id,
            User = user,
            EmailAddress = (user.EmailAddress != newUser.Email) ? newUser.Email : null,
            IdentifierType = newUser.IdentifierType
        };
        // Adding to the rule's collection keeps an already-loaded rule consistent, and adding to
        // the DbContext schedules the insert. The caller still has to save.
        approverRule.ApproverRuleUsers.Add(approverRuleUser);
        dbContext.ApproverRuleUsers.Add(approverRuleUser);

        return approverRuleUser;
    }

    /// <summary>
    /// The member is detached from the loaded collection and marked for deletion; the delete
    /// happens when the caller saves.
    /// </summary>
    public void RemoveUser(ApproverRule approverRule, ApproverRuleUser approverRuleUser)
    {
        approverRule.ApproverRuleUsers.Remove(approverRuleUser);
        dbContext.ApproverRuleUsers.Remove(approverRuleUser);
    }
}
