/*
 * Loads attachments. SelectByIdAsync returns one attachment together with its document, that
 * document's subscription, users and creator, and the attachment's own creator. The other methods
 * use explicit loading on documents the context already tracks, so their results land in each
 * document's Attachments and nothing is returned.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Api.Attachments;
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Site.Services;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Configuration;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories
{
	public class AttachmentRepository(AppDbContext dbContext, ExceptionBuilder exception, ModelConverter mc, RoleAuthorizationService roleAuthorizationService, IOptions<AppGeneralConfig> appGeneralConfig)
	{
		private readonly AppGeneralConfig appGeneralConfig = appGeneralConfig.Value;

		/// <summary>
		/// Document is included three times so that each ThenInclude branches from it separately.
		/// </summary>
		private IQueryable<Attachment> addIncludes(IQueryable<Attachment> query)
		{
			return query
				.Include(a => a.Document)
					.ThenInclude(d => d.Subscription)
				.Include(a => a.Document)
					.ThenInclude(d => d.DocumentUsers)
				.Include(a => a.Document)
					.ThenInclude(d => d.CreatedBy)
				.Include(a => a.CreatedBy);
		}

		public async Task<Attachment> SelectByIdAsync(Guid id, bool includeDeleted = false)
		{
			// Global query filters are bypassed, so the IsDeleted check below decides whether a
			// deleted attachment is returned. Only the not-found error carries the id.
			var query = dbContext.Attachments
				.IgnoreQueryFilters()
				.Where(d => d.Id == id);

			var model = (await addIncludes(query).FirstOrDefaultAsync())
				?? throw exception.Api(ErrorCodes.AttachmentNotFound, new { id });
			if (model.IsDeleted && !includeDeleted)
			{
				throw exception.Api(ErrorCodes.AttachmentNotFound);
			}
			return model;
		}

		private IQueryable<Attachment> getDocumentAttachments(Document doc)
		{
			// Querying the collection entry limits the results to this document's attachments, and
			// LoadAsync puts them into doc.Attachments.
			return dbContext.Entry(doc)
				.Collection(d => d.Attachments)
				.Query()
				.Include(a => a.CreatedBy);
		}

		public async Task LoadAttachmentsAsync(Document doc, bool includeDeleted = false)
		{
			var query = getDocumentAttachments(doc);
			if (includeDeleted)
			{
				query = query.IgnoreQueryFilters();
			}
			await query.LoadAsync();
		}

		/// <summary>
		/// Loads only attachments not marked private, and does not offer the includeDeleted option.
		/// </summary>
		public async Task LoadPublicAttachmentsAsync(Document doc)
		{
			await getDocumentAttachments(doc)
				.Where(a => !a.IsPrivate)
				.LoadAsync();
		}

		public async Task LoadPublicAttachmentsAsync(IEnumerable<Document> docs, bool includeDeleted = false)
		{
			var lDocs = docs.ToList();
			// An empty input returns without querying.
			if (lDocs.Count == 0)
			{
				return;
			}

			var docIds = lDocs.ConvertAll(d => d.Id);
			var subscriptionIds = lDocs.ConvertAll(d => d.SubscriptionId).Distinct().ToList();
			// The attachment's document id must be in the given set, and the document's
			// subscription must be one of theirs. The context then attaches the loaded rows to the
			// tracked documents' collections.
			var query = dbContext.Attachments
				.Include(a => a.CreatedBy)
				.Where(a => !a.IsPrivate
					&& docIds.Contains(a.DocumentId)
					&& subscriptionIds.Contains(a.Document.SubscriptionId));
			if (includeDeleted)
			{
				query = query.IgnoreQueryFilters();
			}
			await query.LoadAsync();
		}
	}
}
