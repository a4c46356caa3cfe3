/*
 * Reads attachments, either one by id or as the Attachments collection of a loaded document.
 * SelectByIdAsync looks past global query filters and then rejects deleted rows itself unless the
 * caller asks for them. The two load methods use explicit loading, which fills doc.Attachments in
 * place instead of returning a list. The public variant loads only attachments whose IsPrivate is
 * false.
 */
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Configuration;

namespace Melsano.Signer.Site.Business.Repositories;

public class AttachmentRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly ModelConverter mc;
    private readonly RoleAuthorizationService roleAuthorizationService;
    private readonly AppGeneralConfig appGeneralConfig;

    public AttachmentRepository(AppDbContext dbContext, ExceptionBuilder exception, ModelConverter mc, RoleAuthorizationService roleAuthorizationService, IOptions<AppGeneralConfig> appGeneralConfig)
    {
        this.dbContext = dbContext;
        this.exception = exception;
        this.mc = mc;
        this.roleAuthorizationService = roleAuthorizationService;
        this.appGeneralConfig = appGeneralConfig.Value;
    }

    /// <summary>
    /// These paths cover the document's subscription, users and creator as well as the attachment's
    /// creator. Callers can then check access without lazy loads.
    /// </summary>
    private IQueryable<Attachment> addIncludes(IQueryable<Attachment> query)
    {
        return query
            .Include(a => a.Document).ThenInclude(d => d.Subscription)
            .Include(a => a.Document).ThenInclude(d => d.DocumentUsers)
            .Include(a => a.Document).ThenInclude(d => d.CreatedBy)
            .Include(a => a.CreatedBy);
    }

    public async Task<Attachment> SelectByIdAsync(Guid id, bool includeDeleted = false)
    {
        // IgnoreQueryFilters lets the lookup reach rows that global filters would hide, and the
        // IsDeleted check below reapplies deletion according to includeDeleted.
        var query = dbContext.Attachments.IgnoreQueryFilters().Where(d => d.Id == id);

        var entity = await addIncludes(query).FirstOrDefaultAsync() ?? throw exception.Api(ErrorCodes.AttachmentNotFound, with.Value(id));

        // A deleted attachment gives the same AttachmentNotFound code as a missing one, but
        // without the id value.
        if (entity.IsDeleted && !includeDeleted)
            throw exception.Api(ErrorCodes.AttachmentNotFound);

        return entity;
    }

    /// <summary>
    /// The query is built from the document's tracked entry, so its results are fixed up into
    /// doc.Attachments when loaded.
    /// </summary>
    private System.Linq.IQueryable<Attachment> getDocumentAttachments(Document doc)
    {
        return dbContext.Entry(doc)
            .Collection(d => d.Attachments)
            .Query()
            .Include(a => a.CreatedBy);
    }

    public async Task LoadAttachmentsAsync(Document doc, bool includeDeleted = false)
    {
        var query = getDocumentAttachments(doc);

        // Query filters are still applied in this method unless deleted rows are requested.
        if (includeDeleted)
            query = query.IgnoreQueryFilters();

        await query.LoadAsync();
    }

    /// <summary>
    /// Only non-private rows are loaded into doc.Attachments. If the collection was not loaded
    /// before, it then holds just the public ones.
    /// </summary>
    public async Task LoadPublicAttachmentsAsync(Document doc)
    {
        await getDocumentAttachments(doc).Where(a => a.IsPrivate == false).LoadAsync();
    }
}
