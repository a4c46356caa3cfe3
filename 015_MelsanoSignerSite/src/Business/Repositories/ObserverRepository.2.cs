/*
 * Looks up observers by id and attaches new observer records to a document. Create adds each new
 * observer to both the context and the document's own collection but never saves, so the caller
 * must call SaveChanges afterwards.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Api;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories
{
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
        /// Throws the OBSERVER_NOT_FOUND API error, carrying the id, instead of returning null.
        /// </summary>
        public async Task<Observer> SelectByIdAsync(Guid id)
        {
            var observer = await dbContext.Observers.FirstOrDefaultAsync(o => o.Id == id);
            return observer ?? throw exception.Api(ErrorCodes.OBSERVER_NOT_FOUND, new { id });
        }

        public void Create(Document doc, List<ObserverCreateModel> observers, Dictionary<Guid, User> usersDict)
        {
            foreach (var observer in observers)
            {
                // The check runs against doc.Observers, which grows at the end of each pass. A
                // user listed twice in the input therefore gets only one observer.
                if (!doc.Observers.Any(o => o.UserId == observer.User.Id))
                {
                    // Every user id in the input must be a key in usersDict, or the indexer
                    // throws.
                    var user = usersDict[observer.User.Id.Value];
                    // EmailAddress is set only when the requested email differs from the user's
                    // own address, and is null otherwise.
                    var newObserver = new Observer
                    {
                        Id = Guid.NewGuid(),
                        UserId = observer.User.Id.Value,
                        EmailAddress = user.EmailAddress != observer.User.Email ? observer.User.Email : null,
                        User = user,
                        NotificationLanguage = observer.NotificationLanguage
                    };

                    dbContext.Observers.Add(newObserver);
                    doc.Observers.Add(newObserver);
                }
            }
        }
    }
}
