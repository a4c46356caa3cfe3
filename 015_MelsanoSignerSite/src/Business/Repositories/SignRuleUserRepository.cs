/*
 * Creates and looks up the participant rows of signing rules. Create maps each participant model
 * to a SignRuleUser bound to an already loaded User. Email, and phone when configuration allows
 * it, are stored only when they differ from the user's own values. The whole batch is then added
 * to the context without saving.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class SignRuleUserRepository
    {
        private readonly AppDbContext dbContext;
        private readonly ExceptionBuilder exception;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly ICombProvider combProvider;

        public SignRuleUserRepository(
            AppDbContext dbContext,
            ExceptionBuilder exception,
            IOptions<AppGeneralConfig> appGeneralConfig,
            ICombProvider combProvider)
        {
            this.dbContext = dbContext;
            this.exception = exception;
            this.appGeneralConfig = appGeneralConfig;
            this.combProvider = combProvider;
        }

        /// <summary>
        /// Key lookup. A missing row raises SignRuleUsersNotFound with the requested id instead of
        /// returning null.
        /// </summary>
        public async System.Threading.Tasks.Task<SignRuleUser> SelectByIdAsync(Guid id)
        {
            var signRule = await dbContext.SignRuleUsers
                .FirstOrDefaultAsync(sru => sru.Id == id);

            return signRule ?? throw exception.Api(ErrorCodes.SignRuleUsersNotFound, new { signRuleUsersId = id });
        }

        public List<SignRuleUser> Create(List<ParticipantUserModel> signRuleUsersModel, Dictionary<Guid, User> usersDict)
        {
            var signRuleUsers = new List<SignRuleUser>();
            foreach (var ruleUser in signRuleUsersModel)
            {
                // Every model must have a non-null Id that is present in usersDict. The Dictionary
                // indexer throws KeyNotFoundException for an absent key.
                var user = usersDict[ruleUser.Id!.Value];
                var signRuleUsersEntity = new SignRuleUser
                {
                    Id = combProvider.Create(),
                    UserId = ruleUser.Id.Value,
                    EmailAddress = user.EmailAddress != ruleUser.Email ? ruleUser.Email : null,
                    User = user,
                    IdentifierType = ruleUser.IdentifierType,
                };
                // Phones are compared in normalized form, so a difference in formatting alone does
                // not count as an override. The stored value is the one NormalizePhone(false)
                // returns. When the setting is off, Phone is left unset.
                if (appGeneralConfig.Value.AllowSetFlowActionPhoneNumber)
                {
                    signRuleUsersEntity.Phone = (user.Phone.NormalizePhone() != ruleUser.Phone.NormalizePhone()) ? ruleUser.Phone.NormalizePhone(false) : null;
                }

                signRuleUsers.Add(signRuleUsersEntity);
            }

            dbContext.SignRuleUsers.AddRange(signRuleUsers);

            return signRuleUsers;
        }
    }
}
