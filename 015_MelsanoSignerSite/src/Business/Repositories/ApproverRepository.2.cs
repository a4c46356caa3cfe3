/*
 * Builds approver flow actions for a document and loads single approvers by id. SelectByIdAsync
 * reads one approver with its User and turns a missing row into an ApproverNotFound API error.
 * Create turns each creation model into an Approver entity, gets its pre-positioned marks from
 * DocumentMarkRepository, and attaches the entity to both the DbContext and the document's
 * FlowActions. Nothing is saved here, so the caller has to save changes afterwards.
 */
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;

public class ApproverRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly DocumentMarkRepository documentMarkRepository;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;

    public ApproverRepository(
        AppDbContext dbContext,
        ExceptionBuilder exception,
        DocumentMarkRepository documentMarkRepository,
        IOptions<AppGeneralConfig> appGeneralConfig
    ) {
        this.dbContext = dbContext;
        this.exception = exception;
        this.documentMarkRepository = documentMarkRepository;
        this.appGeneralConfig = appGeneralConfig;
    }

    /// <summary>
    /// User is eagerly included so that callers can read the approver's user without a second
    /// query.
    /// </summary>
    public async Task<Approver> SelectByIdAsync(Guid id)
    {
        var approver = await dbContext.Approvers
            .Include(a => a.User)
            .FirstOrDefaultAsync(a => a.Id == id);

        if (approver == null)
            throw exception.Api(ErrorCodes.ApproverNotFound, with.Value(id));

        return approver;
    }

    /// <summary>
    /// The caller must have loaded every referenced user into usersDict beforehand. A model whose
    /// User.Id is null makes .Value throw, and an id missing from the dictionary throws
    /// KeyNotFoundException.
    /// </summary>
    public void Create<T>(Document doc, IEnumerable<T> approvers, Dictionary<Guid, User> usersDict)
            where T : FlowActionCreateModel
    {
        foreach (var approver in approvers)
        {
            var user = usersDict[approver.User.Id.Value];

            var approverEntity = new Approver
            {
                Id = Guid.NewGuid(),
                Status = ActionStatus.Created,
                Step = approver.Step,
                CreationDate = DateTimeOffset.Now,
                UpdateDate = DateTimeOffset.Now,
                UserId = approver.User.Id.Value,
                EmailAddress = (user.EmailAddress != approver.User.Email) ? approver.User.Email : null,
                User = user,
                DocumentMarks = documentMarkRepository.CreatePrePositioned(doc.Id, approver.PrePositionedMarks),
                Title = approver.Title,
                SignatureInitialsMode = approver.SignatureInitialsMode ?? SignatureInitialsModes.Required,
                DisableRefusal = approver.DisableRefusal,
                TemplateStartingAction = approver.TemplateStartingAction,
                NotificationLanguage = approver.NotificationLanguage,
                IdentifierType = approver.User.IdentifierType,
            };

            // Imported actions keep their source id when one is given and are marked Finished. A
            // missing creation date falls back to the document's creation date, while UpdateDate
            // is copied as is.
            if (approver is FlowActionImportModel flowActionImportModel)
            {
                //changing data
                approverEntity.Id = flowActionImportModel.Id ?? approverEntity.Id;
                approverEntity.Status = ActionStatus.Finished;
                approverEntity.CreationDate = flowActionImportModel.CreationDate ?? doc.CreationDate;
                approverEntity.UpdateDate = flowActionImportModel.UpdateDate;
            }

            // The entity is added to the DbContext for insertion and to doc.FlowActions so that
            // the in-memory document already sees its new action.
            dbContext.Approvers.Add(approverEntity);
            doc.FlowActions.Add(approverEntity);
        }
    }
}
