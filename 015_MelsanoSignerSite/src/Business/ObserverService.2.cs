/*
 * Applies edits to a Document's observers and removes observers from it, working on the Document's
 * loaded Observers collection and on the EF change tracker of the shared AppDbContext. Neither
 * method calls SaveChangesAsync, so the changes reach the database only when that context is saved
 * afterwards.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business
{
    public class ObserverService
    {
        readonly ExceptionBuilder exception;
        readonly Melsano.Signer.Site.Entities.AppDbContext dbContext;
        readonly IOptions<Melsano.Signer.Site.Configuration.AppGeneralConfig> appGeneralConfig;
        readonly UserService userService;
        readonly ModelConverter modelConverter;


        public ObserverService
         (ExceptionBuilder exception
         , Melsano.Signer.Site.Entities.AppDbContext dbContext
         , IOptions<Melsano.Signer.Site.Configuration.AppGeneralConfig> appGeneralConfig
         , UserService userService
         , ModelConverter modelConverter)
        {
            this.exception = exception;
            this.dbContext = dbContext;
            this.appGeneralConfig = appGeneralConfig;
            this.userService = userService;
            this.modelConverter = modelConverter;
        }

        public async Task<List<RectifiedParticipantModel>> UpdateObserversAsync(Melsano.Signer.Site.Entities.Document doc, List<ObserverEditModel> editedObservers)
        {
            var rectifiedParticipants = new List<RectifiedParticipantModel>();

            foreach (var edit in editedObservers)
            {
                // Each edit must match an observer already on the document by Id, otherwise the
                // loop stops with UserNotFoundOnObserverGroup; edits handled before the failing
                // one stay applied in memory.
                var observer = doc.Observers.FirstOrDefault(o => o.Id == edit.ObserverId) ?? throw exception.Api(ErrorCodes.UserNotFoundOnObserverGroup);
                var user = observer.User;
                var result = await userService.RectifyObserverEditAsync(user, edit);
                // Only non-null results are collected, so the returned list can be shorter than
                // editedObservers or empty.
                if (result != null) rectifiedParticipants.Add(result);
                // The address is kept only as an override of the user's own address: if the user
                // has a@x and the edit says a@x, null is stored; if the edit says b@x, b@x is
                // stored.
                observer.EmailAddress = edit.EmailAddress != observer.User.EmailAddress ? edit.EmailAddress : null;
                observer.NotificationLanguage = edit.NotificationLanguage;
            }

            return rectifiedParticipants;
        }

        public void RemoveDocumentObservers(Melsano.Signer.Site.Entities.Document doc, List<Guid> observersToRemove)
        {
            foreach (var observerId in observersToRemove)
            {
                var observerToRemove = doc.Observers.FirstOrDefault(o => o.Id == observerId) ?? throw exception.Api(ErrorCodes.UserNotFoundOnObserverGroup, observerId);
                // Marking the entry Deleted makes the next save delete the row, while removing it
                // from the collection keeps the in-memory document consistent; an unknown id
                // throws with that id after earlier ids were already removed.
                dbContext.Entry(observerToRemove).State = EntityState.Deleted;
                doc.Observers.Remove(observerToRemove);
            }
        }

    }
}
