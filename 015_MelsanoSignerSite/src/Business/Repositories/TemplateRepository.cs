/*
 * Reads and writes templates and their related data through the EF Core context, and raises an API
 * error carrying the missing id or share key when a single-template lookup finds nothing. Full
 * loads bring in the template with its subscription and fields, then parse each field's JSON
 * config into Config. They can also attach recipients fetched from a separate JSON store by the
 * template's recipients storage id. Create builds a new entity, adds field entities through
 * CreateField and then copies editable data through Update. CreateValue and CreateField add rows
 * to the context without saving them, so a later SaveChangesAsync on the same context persists
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Security.Claims;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RT.Comb;
using SignerEntity = Melsano.Signer.Site.Entities.Signer;

namespace Melsano.Signer.Site.Business.Repositories;

public class TemplateRepository
{
    private readonly AppDbContext appDbContext;
    private readonly ExceptionBuilder exception;
    private readonly ModelConverter mc;
    /// <summary>
    /// Produces the COMB GUIDs used as ids for templates and field values; share keys, storage ids
    /// and new field ids use Guid.NewGuid instead.
    /// </summary>
    private readonly ICombProvider combProvider;
    private readonly RoleAuthorizationService roleAuthorizationService;
    private readonly JsonService jsonService;
    private readonly ITimeService timeService;
    
    public TemplateRepository(AppDbContext appDbContext, ExceptionBuilder exception, ModelConverter mc, JsonService jsonService, ITimeService timeService, ICombProvider combProvider, RoleAuthorizationService roleAuthorizationService)
    {
        this.appDbContext = appDbContext;
        this.exception = exception;
        this.mc = mc;
        this.jsonService = jsonService;
        this.timeService = timeService;
        this.combProvider = combProvider;
        this.roleAuthorizationService = roleAuthorizationService;
    }

    /// <summary>
    /// Returns the bare row with no includes, recipients or parsed field configs, and throws
    /// TemplateNotFound with the id when nothing matches.
    /// </summary>
    public async Task<Template> SelectByIdSimpleAsync(Guid id, bool includeDeleted = false)
    {
        var q = appDbContext.Templates.Where(s => s.Id == id);

        // IgnoreQueryFilters lifts every global query filter on the context for this query, so
        // rows those filters would hide become visible.
        if (includeDeleted) q = q.IgnoreQueryFilters();

        var template = await q.FirstOrDefaultAsync();
        return template ?? throw exception.Api(ErrorCodes.TemplateNotFound, new { templateId = id });
    }

    /// <summary>
    /// Callers that don't need recipients can skip them, since they come from a separate JSON store
    /// rather than the database.
    /// </summary>
    /// <summary>
    /// Applies the change to the stored template and saves it.
    /// </summary>
    public async Task UpdateByIdAsync(Guid id, Action<Template> update)
    {
        // Loads a tracked entity without includes so the change tracker sees the callback's edits;
        // this lookup respects query filters, and SaveChangesAsync also writes any other pending
        // changes in the context, such as values added by CreateValue.
        var template = await appDbContext.Templates.FirstOrDefaultAsync(t => t.Id == id)
            ?? throw exception.Api(ErrorCodes.TemplateNotFound, new { templateId = id });
        update(template);
        await appDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Includes subscription and fields, fetches recipients from the JSON store unless
    /// loadRecipients is false, and parses every field config before returning.
    /// </summary>
    public async Task<Template> SelectByIdAsync(Guid id, bool includeDeleted = false, bool loadRecipients = true)
    {
        var q = appDbContext.Templates
            .Include(t => t.Subscription)
            .Include(t => t.TemplateFields)
            .AsQueryable();

        if (includeDeleted) q = q.IgnoreQueryFilters();

        var template = await q.FirstOrDefaultAsync(s => s.Id == id);
        template = template ?? throw exception.Api(ErrorCodes.TemplateNotFound, new { templateId = id });
        if (loadRecipients) await LoadTemplateRecipientsAsync(template);

        // Runs after the null check because it iterates the found template's TemplateFields.
        loadTemplateFieldConfigs(template);

        return template;
    }


    /// <summary>
    /// Returns an empty list, not an error, when the folder holds no templates.
    /// </summary>
    public async Task<List<Template>> SelectSimpleByFolderIdAsync(Guid folderId, bool includeDeleted = false)
    {
        var q = appDbContext.Templates.Where(t => t.FolderId == folderId);

        if (includeDeleted) q = q.IgnoreQueryFilters();

        var templates = await q.ToListAsync();

        return templates;
    }

    
    /// <summary>
    /// Looks up by the public share key; unlike SelectByIdAsync it never loads recipients and
    /// always respects query filters.
    /// </summary>
    public async Task<Template> SelectByShareKeyAsync(Guid shareKey)
    {

        var template = await appDbContext.Templates
            .Include(t => t.Subscription)
            .Include(t => t.TemplateFields)
            .FirstOrDefaultAsync(s => s.ShareKey == shareKey);

        template = template ?? throw exception.Api(ErrorCodes.TemplateNotFound, new { templateShareKey = shareKey});

        loadTemplateFieldConfigs(template);

        return template;
    }

    /// <summary>
    /// Retorna aplicação de mesmo nome da assinatura do Template
    /// </summary>
    public async Task<Application> GetApplicationAsync(Template template)
    {
        // Finds a non-deleted application in the template's subscription whose name equals the
        // subscription's name, which needs template.Subscription loaded; it yields null when none
        // matches.
        var application = await appDbContext.Applications
            .Where(a => a.SubscriptionId == template.SubscriptionId && !a.IsDeleted)
            .Where(a => a.Name == template.Subscription.Name)
            .FirstOrDefaultAsync();

        return application;
    }

    public async Task<(TemplateFormJson form, Template template)> GetFormAndTemplateAsync(string id)
    {
        // Forms are keyed by a string code in the JSON store, and a missing form becomes
        // InvalidTemplateFormCode before any template lookup.
        var form = await this.jsonService.GetTemplateFormAsync(id);
        form = form ?? throw exception.Api(ErrorCodes.InvalidTemplateFormCode, null);
        // Deleted templates are excluded, so a form pointing at one yields TemplateNotFound.
        var template = await this.SelectByIdAsync(form.TemplateId, includeDeleted: false, loadRecipients: true);

        return (form, template);
    }


    public async Task<List<DocumentTemplateReportDto>> SelectDocumentsWithFieldsAsync(DateTime startDate, DateTime endDate, Guid templateId, bool includeDeleted = false)
    {
        // The date window is half-open, so a start at midnight and an end at the next midnight
        // covers exactly one day, and back-to-back windows never count a document twice.
        var q = appDbContext.Documents
            .Where(document => document.TemplateId == templateId)
            .Where(document => document.CreationDateUtc >= startDate && document.CreationDateUtc < endDate)
            .Select(document => new DocumentTemplateReportDto
            {
                Id = document.Id,
                Name = document.Name,
                CreationDate = document.CreationDateUtc,
                IsDeleted = document.IsDeleted,
                Fields = document.TemplateFieldValues.Select(fieldValue => new TemplateFieldKeyValueDto
                {
                    Key = fieldValue.TemplateField.Key,
                    Value = fieldValue.Value,
                }).ToList(),
            })
            .OrderBy(d => d.CreationDate)
            .AsNoTracking();

        if (includeDeleted) q = q.IgnoreQueryFilters();

        var documents = await q.ToListAsync();

        return documents;
    }

    public async Task<PaginatedSearchResponse<TemplateListModel>> ListBySubscriptionAsync(PaginatedSearchParams searchParams, Guid subscriptionId, ClaimsPrincipal user, bool includeDeleted = false)
    {
        // Permissão para enxergar Templates restritos
        bool hasPermission = roleAuthorizationService.HasPermission(user, Permissions.RestrictedTemplateRead, new SubscriptionSpecifier(subscriptionId));

        var query = appDbContext.Templates
         .Where(s => s.SubscriptionId == subscriptionId)
         .AsNoTracking();

        // Enxergar apenas templates não restritos
        if (!hasPermission)
        {
            // Without the restricted-read permission a user still sees the templates they created,
            // plus every non-restricted one.
            query = query.Where(d => d.CreatedById == user.GetAgentId() || d.IsRestricted == false);
        }

        if (searchParams.Order==PaginationOrders.Desc)
        {
            query = query.OrderByDescending(q =>  q.Name);
        }
        else
        {
            query = query.OrderBy(q => q.Name);
        }
        
        query = query.WithSearchTerm(searchParams.Q);

        if(includeDeleted) query = query.IgnoreQueryFilters();
        
        // Counts the filtered query before paging, so the count is the total number of matches;
        // with Offset 20 and Limit 10 the page holds matches 21 to 30 while the count might be 57.
        int count = await query.CountAsync();
        
        var templates = await query
         .Skip(searchParams.Offset)
         .Take(searchParams.Limit)
         .Select(i => mc.ToListModel(i,user)).ToListAsync();
        
        return new PaginatedSearchResponse<TemplateListModel>(templates, count);
    }

    /// <summary>
    /// Builds the template without adding it to the context; its fields are added through
    /// CreateField when they carry no existing id.
    /// </summary>
    public Template Create(TemplateCreateRequest request, Subscription subscription, Folder folder,  Agent agent)
    {
        // The id is a COMB GUID, while ShareKey, StorageId and the recipients storage id are
        // random GUIDs; the last is kept as a string key into the JSON store.
        var template = new Template
        {
            Id = combProvider.Create(),
            ShareKey = Guid.NewGuid(),
            StorageId = Guid.NewGuid(),
            FileType = request.FileType,
            CreationDate = timeService.GetDateNow(),
            SubscriptionId = subscription.Id,
            Subscription = subscription,
            TemplateRecipientsJsonStorageId = Guid.NewGuid().ToString(),
            IsRestricted = request.IsRestricted,
            CreatedById = agent.Id
        };

        // Fields are created after the id is set so each one copies template.Id; a null Fields
        // list leaves TemplateFields null.
        template.TemplateFields = request.Fields?.ConvertAll(f => CreateField(f, template));

        // Create and edit share one mapping of editable properties, folder and update date through
        // Update.
        Update(template, request, folder);

        return template;
    }


    /// <summary>
    /// Overwrites every editable property from data and stamps UpdateDate; a null folder clears
    /// both FolderId and Folder.
    /// </summary>
    public void Update(Template template, TemplateData data, Folder folder)
    {
        template.Name = data.Name;
        template.NameTemplate = data.NameTemplate;
        template.Description = data.Description;
        template.IsEnabled = data.IsEnabled;
        template.ShareLinkEnabled = data.ShareLinkEnabled;
        template.SignatureType = data.SignatureType;
        template.SecurityContextId = data.SecurityContextId;
        template.FolderId = folder?.Id;
        template.Folder = folder;
        template.UpdateDate = timeService.GetDateNow();
        template.IsRestricted = data.IsRestricted;
        template.ConvertToPdfA = data.ConvertToPdfA;
        template.PdfAProfile = data.PdfAProfile;

    }

    /// <summary>
    /// Adds the value to the context without saving; it is persisted by the next SaveChangesAsync
    /// on this context.
    /// </summary>
    public TemplateFieldValue CreateValue(Guid fieldId, string value, Document doc)
    {
        var fieldValue= new TemplateFieldValue()
        {
            Id = combProvider.Create(),
            DocumentId = doc.Id,
            TemplateFieldId = fieldId,
            Value = value,
        };
        
        appDbContext.TemplateFieldValues.Add(fieldValue);
        
        return fieldValue;
    }

    public async Task LoadTemplateRecipientsAsync(Template template)
    {
        // A null template is ignored instead of throwing.
        if (template == null) return;
        
        var templateRecipientsJson = await jsonService.GetTemplateRecipientsJsonAsync(template.TemplateRecipientsJsonStorageId);

        // Replaces any recipients the entity already held with those from the stored JSON.
        template.TemplateRecipients = templateRecipientsJson.Recipients;
    }

    private void loadTemplateFieldConfigs(Template template)
    {
        // Expects TemplateFields to be loaded, since it parses each field's stored JsonConfig into
        // its Config object.
        template.TemplateFields.ForEach(f => f.Config = JsonConvert.DeserializeObject<TemplateFieldConfigJson>(f.JsonConfig));
    }

    public TemplateField CreateField<T>(T data, Template template) where T: TemplateFieldData
    {

        // Config and its serialized JsonConfig are built from the same object, so both hold the
        // same values on the new entity.
        var configJson = new TemplateFieldConfigJson
        {
            AllowedValues = data.AllowedValues,
            PositiveValue = data.PositiveValue,
            NegativeValue = data.NegativeValue
        };

        // When data is a TemplateFieldModel with an Id, that id is reused so the entity matches an
        // existing field; otherwise a new GUID is assigned.
        var existingModel = data as TemplateFieldModel;

        var templateField = new TemplateField
        {
            Id = existingModel?.Id ?? Guid.NewGuid(),
            Name = data.Name,
            Key = data.Key,
            Type = data.Type,
            Description = data.Description,
            Config = configJson,
            JsonConfig = JsonConvert.SerializeObject(configJson),
            IsRequired = data.IsRequired,
            Order = data.Order,
            TemplateId = template.Id,
            IsTemplateDefined = data.IsTemplateDefined
        };

        // Only a field without an existing id is added to the context as new; one with an id is
        // returned unregistered.
        if(existingModel?.Id == null)
        {
            appDbContext.Add(templateField);
        }

        return templateField;
    }
}
