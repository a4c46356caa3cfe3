/*
 * Adds observers to a document and looks single observers up by id, working on the tracked
 * AppDbContext. Create only stages new Observer rows in the context and in the document's
 * collection, and leaves saving to the caller, while a lookup of a missing id throws an API error.
 */
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Commons.EmailSender;
using System.Net.Mail;

namespace Melsano.Signer.Site.Business.Repositories;

public class ObserverRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;

    public ObserverRepository(AppDbContext dbContext, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.exception = exception;
    }

    /// <summary>
    /// Returns a tracked entity, so changes to it are written by the next SaveChangesAsync on the
    /// same context; a missing id throws OBSERVER_NOT_FOUND with the id attached.
    /// </summary>
    public async Task<Observer> SelectByIdAsync(Guid id)
    => await dbContext.Observers.FirstOrDefaultAsync(o => o.Id == id)
        ?? throw exception.Api(ErrorCodes.OBSERVER_NOT_FOUND, new { id });

    /// <summary>
    /// Every observer's User.Id must be set and present as a key in usersDict, otherwise the
    /// lookups throw.
    /// </summary>
    public void Create(Document doc, List<ObserverCreateModel> observers, Dictionary<Guid, User> usersDict)
    {
        foreach (var observer in observers)
        {
            // Checking doc.Observers, which also gains each new observer below, skips users
            // already observing and repeats within the list: two entries for one user add one
            // observer.
            if (!doc.Observers.Any(o => o.UserId == observer.User.Id))
            {
                var user = usersDict[observer.User.Id!.Value];
                var docObserver = new Observer
                {
                    Id = Guid.NewGuid(),
                    UserId = observer.User.Id!.Value,
                    EmailAddress = user.EmailAddress != observer.User.Email ? observer.User.Email : null,      // Observer "incorporates" User. So when both are the same
                    User = user,
                    NotificationLanguage = observer.NotificationLanguage,
                };
                dbContext.Observers.Add(docObserver);
                doc.Observers.Add(docObserver);
            }
        }
    }
}
