/*
 * Creates and edits approver rules, which are flow actions carried out by a group of users. Create
 * maps each model to an ApproverRule with a COMB id and times from the time service. It passes the
 * rule's user list and the shared users dictionary to ApproverRuleUserRepository.Create, then adds
 * the rules to the context and the document. AddUser and RemoveUser change the rule's loaded
 * collection and the context's tracked set together. No method here saves changes.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Api;
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Entities;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Configuration;
using System.Threading.Tasks;
using System;

namespace Melsano.Signer.Site.Business.Repositories
{
	public class ApproverRuleRepository(AppDbContext dbContext,
		ApproverRuleUserRepository approverRuleUserRepository,
		ExceptionBuilder exception,
		DocumentMarkRepository documentMarkRepository,
		RT.Comb.ICombProvider combProvider,
		ITimeService timeService,
		IOptions<IdentifierScopeConfig> identifierScopeConfig)
	{
		private readonly IdentifierScopeConfig identifierScopeConfig = identifierScopeConfig.Value;

		public async Task<ApproverRule> SelectByIdAsync(Guid id)
		{
			var approverRulerUser = await dbContext.ApproverRules
				.FirstOrDefaultAsync(ar => ar.Id == id);
			// A missing id raises ApproverRuleIdNotFound with the id as detail.
			return approverRulerUser ?? throw exception.Api(ErrorCodes.ApproverRuleIdNotFound, new { id });
		}

		/// <summary>Creates a list of ApproverRules in this document.</summary>
		public void Create(Document doc, IEnumerable<FlowActionCreateModel> approverRules, Dictionary<Guid, User> usersDict)
		{
			// ToList runs the mapping once, so each rule gets one id and one set of child users.
			// That same list then feeds both the context and doc.FlowActions.
			// NumberRequiredApprovers defaults to 1 and AllowRuleFlowToContinueIfRefused to false
			// when the model leaves them null.
			var list = approverRules.Select(approverRule => new ApproverRule
			{
				Id = combProvider.Create(),
				RuleName = approverRule.RuleName,
				Status = ActionStatus.Waiting,
				Step = approverRule.Step,
				CreationDate = timeService.GetDateNow(),
				UpdateDate = timeService.GetDateNow(),
				NumberRequiredApprovers = approverRule.NumberRequiredActions ?? 1,
				DocumentMarks = documentMarkRepository.CreatePrePositioned(doc.Id, approverRule.PrePositionedMarks),
				Title = approverRule.Title,
				ApproverRuleUsers = approverRuleUserRepository.Create(approverRule.RuleUsers, usersDict),
				SignatureInitialsMode = approverRule.SignatureInitialsMode ?? SignatureInitialsModes.UsedGeneral,
				AllowRuleFlowToContinueIfRefused = approverRule.AllowRuleFlowToContinueIfRefused ?? false,
				DisableRefusal = approverRule.DisableRefusal,
				NotificationLanguage = approverRule.NotificationLanguage,
			}).ToList();

			dbContext.ApproverRules.AddRangeAsync(list);
			doc.FlowActions.AddRange(list);
		}

		/// <summary>
		/// Links the new ApproverRuleUser to its rule and user by both id and navigation, then
		/// returns it to the caller. As in Create, EmailAddress is kept only when newUser's email
		/// differs from the user's stored one.
		/// </summary>
		public ApproverRuleUser AddUser(ApproverRule approverRule, User user, Api.Users.ParticipantUserModel newUser)
		{
			var approverRuleUser = new ApproverRuleUser
			{
				Id = combProvider.Create(),
				ApproverRuleId = approverRule.Id,
				ApproverRule = approverRule,
				UserId = user.Id,
				User = user,
				EmailAddress = (user.EmailAddress != newUser.Email) ? newUser.Email : null,
				OperatorEmail = newUser.OperatorEmail.TrimToNull(),
				IdentifierType = newUser.IdentifierType,
				IdentifierNotInformed = identifierScopeConfig.IsIdentifierNotInformed(newUser.IdentifierType, newUser.Identifier),
			};

			// Updating the rule's collection as well as the context keeps an already loaded rule
			// correct without a reload.
			approverRule.ApproverRuleUsers.Add(approverRuleUser);
			dbContext.ApproverRuleUsers.Add(approverRuleUser);

			return approverRuleUser;
		}

		/// <summary>
		/// Mirrors AddUser: drops the entry from the loaded collection and marks it for deletion in
		/// the context.
		/// </summary>
		public void RemoveUser(ApproverRule approverRule, ApproverRuleUser approverRuleUser)
		{
			approverRule.ApproverRuleUsers.Remove(approverRuleUser);
			dbContext.ApproverRuleUsers.Remove(approverRuleUser);
		}
	}
}
