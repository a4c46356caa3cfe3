/*
 * Reads, pages and creates subscription records through the EF Core context, covering personal
 * subscriptions (those with an OwnerId) and organizations (OwnerId null). Single-record lookups
 * throw a SubscriptionNotFound API error from ExceptionBuilder when nothing matches, and list
 * queries are turned into response models by the model converter. Billing, access-control and
 * totals options decide whether invoices are loaded, whether personal listings are allowed,
 * whether document totals are masked and whether new subscriptions get a trial date. The create
 * methods at most add the entity to the context and never save, so persisting is up to the caller.
 */
using System.Linq.Expressions;
using System.Security.Claims;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class SubscriptionRepository
    {
        /// <summary>
        /// Caps the batch loop in ListAsync; with batches of 500 this bounds one listing at
        /// 5,000,000 subscriptions.
        /// </summary>
        private const int MaxIterations = 10000;
        /// <summary>
        /// Page size of each batch query in ListAsync.
        /// </summary>
        private const int MaxNumberOfSubscriptionsReturnedPerQuery = 500;
        private readonly ModelConverter mc;
        private readonly AppDbContext dbContext;
        private readonly ExceptionBuilder exception;
        private readonly IOptions<AccessControlConfig> accessControlConfig;
        private readonly IOptions<TotalsConfig> totalsConfig;
        private readonly IOptions<BillingConfig> billingConfig;
        private readonly ITimeService timeService;
        private readonly RoleAuthorizationService roleAuthorizationService;

        public SubscriptionRepository(AppDbContext dbContext, ModelConverter modelConverter, ExceptionBuilder exception, IOptions<BillingConfig> billingConfig, IOptions<AccessControlConfig> accessControlConfig, IOptions<TotalsConfig> totalsConfig, ITimeService timeService, RoleAuthorizationService roleAuthorizationService)
        {
            mc = modelConverter;
            this.dbContext = dbContext;
            this.exception = exception;
            this.billingConfig = billingConfig;
            this.accessControlConfig = accessControlConfig;
            this.totalsConfig = totalsConfig;
            this.timeService = timeService;
            this.roleAuthorizationService = roleAuthorizationService;
        }

        /// <summary>
        /// The documents (of every subscription) for callers that count or filter them further.
        /// </summary>
        public IQueryable<Document> Documents() => dbContext.Documents;

        /// <summary>
        /// Loads one subscription with its Owner, and optionally with invoices and their gateway
        /// invoices, throwing SubscriptionNotFound with the id when none matches.
        /// </summary>
        public async Task<Subscription> SelectByIdAsync(Guid id, bool includeDeleted = false, bool includeInvoices = false)
        {
            IQueryable<Subscription> query = dbContext.Subscriptions
                .Include(s => s.Owner);

            // IgnoreQueryFilters drops every global filter configured on the model, so rows those
            // filters would hide become visible to this lookup.
            if (includeDeleted)
                query = query.IgnoreQueryFilters();

            if (includeInvoices)
                query =
                    query.Include(s => s.Invoices)
                        .ThenInclude(i => i.GatewayInvoices);

            var sub = await query.FirstOrDefaultAsync(s => s.Id == id);
            return sub ?? throw exception.Api(ErrorCodes.SubscriptionNotFound, new { id });
        }

        public async Task<Subscription> SelectPersonalSubscriptionByUserIdAsync(Guid id)
        {
            var sub = await dbContext.Subscriptions
                .Include(s => s.Owner)
                .FirstOrDefaultAsync(s => s.OwnerId == id);
            return sub ?? throw exception.Api(ErrorCodes.SubscriptionNotFound, new { id });
        }

        public async Task<Subscription> SelectSubscriptionByIdWithInvoicesOrNotAsync(Guid id, bool includeDeleted = false)
        {
            // Invoices are needed only when billing is on and debt blocks deletion; in every other
            // case the lookup skips loading them.
            var includeInvoices = billingConfig.Value.Enabled && billingConfig.Value.BlockSubscriptionDeletionIfHasPaymentDebt;
            return await SelectByIdAsync(id, includeDeleted, includeInvoices);
        }

        /// <summary>
        /// Returns every subscription matching the optional flags by reading them in ordered
        /// batches rather than in one query.
        /// </summary>
        public async Task<List<Subscription>> ListAsync(bool billingDisabled = false, bool blocked = false, bool excludePersonal = false)
        {
            IQueryable<Subscription> query = dbContext.Subscriptions.AsQueryable();

            // Organizations have no owner to load, so Owner is included only when personal
            // subscriptions may be in the result.
            if (excludePersonal)
            {
                query = query.Where(s => s.OwnerId == null);
            }
            else
            {
                query = query.Include(s => s.Owner);
            }

            var subs = new List<Subscription>();
            var offset = 0;

            if (billingDisabled)
            {
                query = query.Where(s => s.IsBillingDisabled);
            }

            if (blocked)
            {
                query = query.Where(s => s.IsBlocked);
            }

            // Paging with Skip needs a stable order; Id breaks ties between equal names so no row
            // shifts between batches.
            var orderBy = query.OrderBy(s => s.Name)
                               .ThenBy(s => s.Id);
            
            bool hasNext;
            var iteractions = 0;
            do
            {
                var dbList = await orderBy.Skip(offset).Take(MaxNumberOfSubscriptionsReturnedPerQuery).ToListAsync();
                // A full batch means more rows may follow; for exactly 1000 rows, the third query
                // returns 0 rows and ends the loop.
                hasNext = dbList.Count == MaxNumberOfSubscriptionsReturnedPerQuery;
                subs.AddRange(dbList);
                offset = offset + dbList.Count;
                iteractions++;
            } while (hasNext && iteractions < MaxIterations);

            return subs;
        }


        /// <summary>
        /// Lists the most recently updated organizations the user holds at least one role in, with
        /// n capped at 100.
        /// </summary>
        public async Task<OrganizationRecentResponse> SelectRecentByUserAsync(Guid userId, IEnumerable<SubscriptionAccessModel> subAccesses, int n = 10)
        {
            n = Math.Min(n, 100);
            // Only subscriptions where the user has at least one role count; the ids go into the
            // database query through Contains.
            var subIds = subAccesses.Where(sa => sa.Roles.Any()).Select(sa => sa.SubscriptionId);
            var query = dbContext.Subscriptions
                                    .Where(s => s.OwnerId == null && subIds.Contains(s.Id));
            var organizations =
                await query.OrderByDescending(s => s.UpdateDateUtc).Take(n).ToListAsync();
            // The total is computed on the same filtered query, given the cap of 100, n, and the
            // number of organizations already fetched.
            var total = await QueryExtensions.TresholdCountAsync(query, 100, n, 0, organizations.Count, true);

            return new OrganizationRecentResponse
            {
                Total = total,
                Organizations = organizations.ConvertAll(o => mc.ToOrganizationModel(o)),
            };
        }

        /// <summary>
        /// Builds organization totals: document counts per status code computed in the database,
        /// plus folder and template counts.
        /// </summary>
        public async Task<OrganizationDetailsModel> SelectDetailsByIdAsync(Guid id, ClaimsPrincipal user, bool viewRestrictedTemplate)
        {
            IQueryable<IGrouping<OrganizationDocumentCountGroupKeyDto, Document>> query = dbContext.Documents
                .Where(d => d.SubscriptionId == id)
                .GroupBy(d => new OrganizationDocumentCountGroupKeyDto
                {
                    StatusCode = d.StatusCode,
                });

            var treshold = totalsConfig.Value.HideOrganizationDocumentTotalsTreshold;
            IQueryable<OrganizationDocumentCountDto> documentsCount;
            // When hiding is on, any status group above the threshold reports -1; with a threshold
            // of 1000, a group of 1500 documents yields -1.
            if (totalsConfig.Value.HideOrganizationDocumentTotals)
            {
                documentsCount = query.Select(x => new OrganizationDocumentCountDto
                {
                    Key = x.Key,
                    Count = x.Count() > treshold ? -1 : x.Count()
                });
            }
            else
            {
                documentsCount = query.Select(x => new OrganizationDocumentCountDto
                {
                    Key = x.Key,
                    Count = x.Count()
                });
            }

            var countList = await documentsCount.ToListAsync();
            // The groups of both pending statuses are summed into TotalPendingDocuments; a hidden
            // (-1) group hides the whole pending total.
            var countPending = countList.Where(q => q.Key.StatusCode == DocumentStatus.WaitingSignatures.GetCode() || q.Key.StatusCode == DocumentStatus.DefinitionPending.GetCode());
            var totalPendingDocuments = countPending.Any(p => p.Count == -1) ? -1 : countPending.Sum(x => x.Count);
            // Every status other than the two pending ones counts as concluded, and a hidden group
            // again hides the whole total.
            var countConcluded = countList.Where(q => q.Key.StatusCode != DocumentStatus.WaitingSignatures.GetCode() && q.Key.StatusCode != DocumentStatus.DefinitionPending.GetCode());
            var totalConcludedDocuments = countConcluded.Any(p => p.Count == -1) ? -1 : countConcluded.Sum(x => x.Count);
            IQueryable<Template> templates = dbContext.Templates.Where(d => d.SubscriptionId == id);
            // Without the right to view restricted templates, the user only counts unrestricted
            // templates and those they created.
            if (viewRestrictedTemplate == false)
            {
                templates = templates.Where(d => d.CreatedById == user.GetAgentId() || d.IsRestricted == false);
            }

            // The threshold is returned even when hiding is off; folder and template counts run
            // here as synchronous queries.
            return new OrganizationDetailsModel
            {
                TotalPendingDocuments = totalPendingDocuments,
                TotalConcludedDocuments = totalConcludedDocuments,
                TotalDocumentsTreshold = treshold,
                TotalFolders = dbContext.Folders.Count(f => f.SubscriptionId == id),
                TotalTemplates = templates.Count()
            };
        }

        /// <summary>
        /// Pages personal subscriptions or organizations by search term, newest update first, with
        /// the total of all matches.
        /// </summary>
        public async Task<PaginatedSearchResponse<OrganizationInfoModel>> SelectPaginatedAsync(PaginatedSearchParams searchParams, bool personal)
        {
            IQueryable<Subscription> query;

            if (personal)
            {
                // Personal listing is refused with DisabledAction unless access control is open
                // and personal accounts are not blocked.
                if (!accessControlConfig.Value.IsOpen || accessControlConfig.Value.BlockPersonalAccounts)
                {
                    throw exception.Api(ErrorCodes.DisabledAction, null);
                }

                query = dbContext.Subscriptions
                    .WithPersonalSubscriptionNameSearchTerm(searchParams.Q)
                    .Where(s => s.OwnerId != null)
                    .Include(s => s.Owner);
            }
            else
            {
                query = dbContext.Subscriptions
                    .WithSearchTerm(searchParams.Q)
                    .Where(s => s.OwnerId == null);

            }

            // The count runs before paging, so it reports all matches, not only the returned page.
            var count = await query.CountAsync();
            var subs =
                await query.OrderByDescending(s => s.UpdateDateUtc)
                    .Skip(searchParams.Offset)
                    .Take(searchParams.Limit)
                    .ToListAsync();
            return new PaginatedSearchResponse<OrganizationInfoModel>(subs.ConvertAll(s => mc.ToOrganizationModel(s)), count);
        }

        /// <summary>
        /// Pages organizations the user has at least one role in, filtered by the search term, with
        /// the total count.
        /// </summary>
        public async Task<PaginatedSearchResponse<OrganizationInfoModel>> SelectNoPersonalByUserAndQueryAsync(PaginatedSearchParams searchParams, IEnumerable<SubscriptionAccessModel> subAccesses)
        {
            var subIds = subAccesses.Where(sa => sa.Roles.Any()).Select(sa => sa.SubscriptionId);
            var query = dbContext.Subscriptions
                                    .Where(s => s.OwnerId == null && subIds.Contains(s.Id));
            var result = query.WithSearchTerm(searchParams.Q);
            var count = await result.CountAsync();
            var subs =
                await result.OrderByDescending(s => s.UpdateDateUtc)
                              .Skip(searchParams.Offset)
                              .Take(searchParams.Limit)
                              .ToListAsync();

            return new PaginatedSearchResponse<OrganizationInfoModel>(subs.ConvertAll(s => mc.ToOrganizationModel(s)), count);
        }

        /// <summary>
        /// True only when a subscription with this id exists and has an owner.
        /// </summary>
        public async Task<bool> IsPersonalSubscriptionAsync(Guid id)
        {
            return await dbContext.Subscriptions.Where(s => s.Id == id && s.OwnerId != null).AnyAsync();
        }

        /// <summary>
        /// Builds a new subscription; personal ones carry an owner and null name and identifier,
        /// organizations the reverse.
        /// </summary>
        private Subscription create(string name, string identifier, Guid? ownerId = null, bool addToContext = true)
        {
            var sub = new Subscription
            {
                Name = name,
                Identifier = identifier,
                CreationDate = DateTimeOffset.Now,
                UpdateDate = DateTimeOffset.Now,
                OwnerId = ownerId
            };

            // The trial end is the service's current date plus TrialPeriodDays, e.g. 14 days
            // ahead; if trials are enabled, TrialPeriodDays must be set, since .Value throws on
            // null.
            if (billingConfig.Value.TrialPeriodEnabled)
            {
                sub.TrialUntilDate = timeService.GetDateNow().AddDays(billingConfig.Value.TrialPeriodDays!.Value);
            }

            // With addToContext false the entity is only returned, leaving attaching and saving to
            // the caller.
            if (addToContext)
            {
                dbContext.Subscriptions.Add(sub);
            }

            return sub;
        }

        public Subscription CreatePersonal(Guid ownerId, bool addToContext = true)
        {
            return create(null, null, ownerId, addToContext);
        }

        public Subscription Create(string name, string identifier, bool addToContext = true)
        {
            return create(name, identifier, null, addToContext);
        }

        /// <summary>
        /// Returns the applications of one subscription, each with its Subscription loaded.
        /// </summary>
        public async Task<List<Application>> GetSubscriptionApplicationsAutocompleteAsync(Guid subscriptionId)
        {
            var query = dbContext.Applications.Include(a => a.Subscription).Where(a => a.SubscriptionId == subscriptionId);
            return await query.ToListAsync();
        }
    }
}
