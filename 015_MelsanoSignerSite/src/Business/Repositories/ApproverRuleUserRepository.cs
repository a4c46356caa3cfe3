/*
 * Builds the user entries of an approver rule and looks one up by id. Create is called by
 * ApproverRuleRepository.Create, which assigns the returned list to the new rule's
 * ApproverRuleUsers. For that reason ApproverRuleId is not set here.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Api;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Api.Users;
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Configuration;
using System.Threading.Tasks;
using System;

namespace Melsano.Signer.Site.Business.Repositories
{
	public class ApproverRuleUserRepository(AppDbContext dbContext,
		ExceptionBuilder exception,
		RT.Comb.ICombProvider combProvider,
		IOptions<AppGeneralConfig> appGeneralConfig,
		IOptions<IdentifierScopeConfig> identifierScopeConfig)
	{
		private readonly IdentifierScopeConfig identifierScopeConfig = identifierScopeConfig.Value;

		public async Task<ApproverRuleUser> SelectByIdAsync(Guid id)
		{
			var approverRulerUser = await dbContext.ApproverRuleUsers
				.FirstOrDefaultAsync(sru => sru.Id == id);
			// A missing id raises ApproverRuleUserIdNotFound with the id as detail.
			return approverRulerUser ?? throw exception.Api(ErrorCodes.ApproverRuleUserIdNotFound, new { id });
		}

		/// <summary>Creates a list of ApproverRuleUsers in this ApproverRule.</summary>
		public List<ApproverRuleUser> Create(List<ParticipantUserModel> approverRuleUsersModel, Dictionary<Guid, User> usersDict)
		{
			// Models without an Id are skipped, so the result can be shorter than the input. For
			// example, three models with one lacking an id give two entries. Every remaining id
			// must be a key in usersDict, or the indexer throws. EmailAddress is null when it
			// matches the user's stored address.
			var list = approverRuleUsersModel
				.Where(approverRuleUser => approverRuleUser.Id.HasValue)
				.Select(approverRuleUser => new ApproverRuleUser
				{
					Id = combProvider.Create(),
					UserId = approverRuleUser.Id!.Value,
					EmailAddress = (usersDict[approverRuleUser.Id!.Value].EmailAddress != approverRuleUser.Email) ? approverRuleUser.Email : null,
					OperatorEmail = approverRuleUser.OperatorEmail.TrimToNull(),
					User = usersDict[approverRuleUser.Id.Value],
					IdentifierType = approverRuleUser.IdentifierType,
					IdentifierNotInformed = identifierScopeConfig.IsIdentifierNotInformed(approverRuleUser.IdentifierType, approverRuleUser.Identifier),
				}).ToList();

			// The entries are added to the context before they are returned.
			dbContext.ApproverRuleUsers.AddRange(list);
			return list;
		}
	}
}
