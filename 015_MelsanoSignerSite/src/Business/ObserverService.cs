/*
 * Applies observer edits and removals to a document's in-memory observer collection.
 * UpdateObserversAsync matches each edit to an existing observer by id and throws an API error for
 * an unknown id. It lets UserService return an optional rectified participant per edit and
 * collects the non-null ones for the caller. It stores a per-document email only when it differs
 * from the user's own address. RemoveDocumentObservers marks each matched observer Deleted in the
 * EF Core context and drops it from the collection; neither method saves changes itself.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

public class ObserverService
{
	private readonly ExceptionBuilder exception;
	private readonly AppDbContext dbContext;
	private readonly IOptions<AppGeneralConfig> appGeneralConfig;
	private readonly UserService userService;
	private readonly ModelConverter modelConverter;

	public ObserverService(ExceptionBuilder exception,
						   AppDbContext dbContext,
						   IOptions<AppGeneralConfig> appGeneralConfig,
						   UserService userService,
						   ModelConverter modelConverter)
	{
		this.exception = exception;
		this.dbContext = dbContext;
		this.appGeneralConfig = appGeneralConfig;
		this.userService = userService;
		this.modelConverter = modelConverter;
	}

	public async Task<List<RectifiedParticipantModel>> UpdateObserversAsync(Document doc, List<ObserverEditModel> editedObservers)
	{
		List<RectifiedParticipantModel> rectifiedParticipants = new List<RectifiedParticipantModel>();

		foreach (var edit in editedObservers)
		{
			// Edits run one at a time, so an unknown id throws after earlier edits in the list
			// have already changed their observers in memory.
			var observer = doc.Observers.FirstOrDefault(o => o.Id == edit.ObserverId) ?? throw exception.Api(ErrorCodes.InvalidDocumentObserver);
			var user = observer.User;
			var rectifiedParticipant = await userService.RectifyObserverEditAsync(user, edit);

			if (rectifiedParticipant is not null)
			{
				rectifiedParticipants.Add(rectifiedParticipant);
			}

			// The override is kept only when it differs from the user's address: user a@x with
			// edit a@x stores null, while edit b@x stores b@x.
			observer.EmailAddress = edit.EmailAddress != observer.User.EmailAddress ? edit.EmailAddress : null;
			observer.NotificationLanguage = edit.NotificationLanguage;
		}

		return rectifiedParticipants;
	}

	public void RemoveDocumentObservers(Document doc, List<Guid> observersToRemove)
	{
		foreach (var observerId in observersToRemove)
		{
			var observer = doc.Observers.FirstOrDefault(o => o.Id == observerId) ?? throw exception.Api(ErrorCodes.InvalidDocumentObserver, new { observerId });
			// Marking the entry Deleted makes the row be removed on the next save, instead of
			// depending on how removal from the navigation collection is mapped.
			dbContext.Entry(observer).State = EntityState.Deleted;
			doc.Observers.Remove(observer);
		}
	}
}
