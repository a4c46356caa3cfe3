/*
 * Loads single approver-rule members by id and builds member entities from participant models.
 * Create skips models without a user id, looks each user up in a preloaded dictionary, and
 * registers the new rows with the DbContext. It returns them to the caller, which attaches them to
 * their rule.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;
public class ApproverRuleUserRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly ICombProvider combProvider;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;

    public ApproverRuleUserRepository(
        AppDbContext dbContext,
        ExceptionBuilder exception,
        ICombProvider combProvider,
        IOptions<AppGeneralConfig> appGeneralConfig
    ) {
        this.dbContext = dbContext;
        this.exception = exception;
        this.combProvider = combProvider;
        this.appGeneralConfig = appGeneralConfig;
    }

    public async Task<ApproverRuleUser> SelectByIdAsync(Guid id)
    {
        var approverRuleUser = await dbContext.ApproverRuleUsers
                .FirstOrDefaultAsync(sru => sru.Id == id);

        if (approverRuleUser == null)
            throw exception.Api(ErrorCodes.ApproverRuleUserNotFound, with.Value(id));

        return approverRuleUser;
    }

    /// <summary>
    /// ApproverRuleId is not set here. The link comes from the caller assigning the returned list
    /// to a rule's ApproverRuleUsers. A null model list makes Where throw, and an empty one returns
    /// an empty list.
    /// </summary>
    public List<ApproverRuleUser> Create(List<ParticipantUserModel> approverRuleUsersModel, Dictionary<Guid, User> usersDict)
    {
        // Models with a null Id are dropped silently, so the result can be shorter than the input.
        // Any remaining id missing from usersDict throws KeyNotFoundException. EmailAddress is
        // null unless the model's email differs from the stored user email.
        var approverRuleUsers = approverRuleUsersModel
            .Where(approverRuleUser => approverRuleUser.Id != null)
            .Select(approverRuleUser => new ApproverRuleUser
            {
                Id = combProvider.Create(),
                UserId = approverRuleUser.Id.Value,
                EmailAddress = (usersDict[approverRuleUser.Id.Value].EmailAddress != approverRuleUser.Email) ? approverRuleUser.Email : null,
                User = usersDict[approverRuleUser.Id.Value],
                IdentifierType = approverRuleUser.IdentifierType
            }).ToList();

        // The rows are only tracked for insertion; the caller saves.
        dbContext.ApproverRuleUsers.AddRange(approverRuleUsers);

        return approverRuleUsers;

    }
}
