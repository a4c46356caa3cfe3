/*
 * Creates Approver flow actions for a document and looks them up by id. Create turns each incoming
 * model into an Approver, takes its User from a dictionary the caller fills beforehand, and adds
 * it both to the context and to the document's FlowActions. Nothing here saves changes, so the
 * caller must save afterwards.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Api;
using System;
using Melsano.Signer.Api.FlowActions;
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Configuration;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories
{
	public class ApproverRepository(AppDbContext dbContext,
		ExceptionBuilder exception,
		DocumentMarkRepository documentMarkRepository,
		IOptions<AppGeneralConfig> appGeneralConfig,
		IOptions<IdentifierScopeConfig> identifierScopeConfig)
	{
		private readonly IdentifierScopeConfig identifierScopeConfig = identifierScopeConfig.Value;

		public async Task<Approver> SelectByIdAsync(Guid id)
		{
			var approver = await dbContext.Approvers
				.Include(a => a.User)
				.FirstOrDefaultAsync(a => a.Id == id);
			// A missing id raises ApproverIdNotFound with the id as detail.
			return approver ?? throw exception.Api(ErrorCodes.ApproverIdNotFound, new { id });
		}

		public void Create<T>(Document doc, IEnumerable<T> approvers, Dictionary<Guid, User> usersDict) where T : FlowActionCreateModel
		{
			foreach (var approver in approvers)
			{
				// The model's user id must be set, or .Value throws. It must also be a key in
				// usersDict, or the indexer throws KeyNotFoundException.
				var user = usersDict[approver.User.Id!.Value];
				// EmailAddress is kept only when it differs from the user's stored address. For
				// example, a user with a@x and a model with b@x stores b@x, while equal addresses
				// store null.
				var model = new Approver
				{
					Id = Guid.NewGuid(),
					Status = Api.ActionStatus.Waiting,
					Step = approver.Step,
					CreationDate = DateTimeOffset.Now,
					UpdateDate = DateTimeOffset.Now,
					UserId = approver.User.Id.Value,
					EmailAddress = (user.EmailAddress != approver.User.Email) ? approver.User.Email : null,
					OperatorEmail = approver.OperatorEmail.TrimToNull(),
					User = user,
					DocumentMarks = documentMarkRepository.CreatePrePositioned(doc.Id, approver.PrePositionedMarks),
					Title = approver.Title,
					SignatureInitialsMode = approver.SignatureInitialsMode ?? SignatureInitialsModes.UsedGeneral,
					DisableRefusal = approver.DisableRefusal,
					TemplateStartingAction = approver.TemplateStartingAction,
					NotificationLanguage = approver.NotificationLanguage,
					IdentifierType = approver.User.IdentifierType,
					IdentifierNotInformed = identifierScopeConfig.IsIdentifierNotInformed(approver.User.IdentifierType, approver.User.Identifier),
				};
				// Imported actions are already finished. They keep their supplied id if there is
				// one and become Closed. They take the supplied creation date or fall back to the
				// document's, and UpdateDate is copied even when null.
				if (approver is FlowActionImportModel m)
				{
					model.Id = m.Id ?? model.Id;
					model.Status = ActionStatus.Closed;
					model.CreationDate = m.CreationDate ?? doc.CreationDate;
					model.UpdateDate = m.UpdateDate;
				}
				// Adding to both the context and doc.FlowActions lets the document see the new
				// action before any save.
				dbContext.Approvers.Add(model);
				doc.FlowActions.Add(model);
			}
		}
	}
}
