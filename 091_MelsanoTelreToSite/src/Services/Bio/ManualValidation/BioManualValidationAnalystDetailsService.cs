/*
 * Serves the detail views for one manual-validation analyst: the analyst record with its current
 * roles and period stats, a paged history of its status changes, and a paged list of its analyses.
 * Each public entry point first loads the analyst by id and requires the manage permission on it.
 * Period and paging checks, stats rows and analysis pages come from the stats service. Status
 * changes are queried here directly and decoded from stored codes into enum values.
 */
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Site.ClientAppApi.Bio.ManualValidation;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;

namespace Melsano.TelreTo.Site.Services.Bio.ManualValidation {

    public class BioManualValidationAnalystDetailsService {

        private AppDbContext dbContext;
        private IAuthorizationService authorizationService;
        private RequestContext requestContext;
        private BioManualValidationStatsService statsService;
        private RoleAuthorizationService roleAuthorizationService;

        public BioManualValidationAnalystDetailsService(
            AppDbContext dbContext,
            IAuthorizationService authorizationService,
            RequestContext requestContext,
            BioManualValidationStatsService statsService,
            RoleAuthorizationService roleAuthorizationService
        ) {
            this.dbContext = dbContext;
            this.authorizationService = authorizationService;
            this.requestContext = requestContext;
            this.statsService = statsService;
            this.roleAuthorizationService = roleAuthorizationService;
        }

        /// <summary>
        /// A missing id throws ResourceNotFound before any permission check runs. The permission is
        /// checked against the loaded analyst entity, passed as the resource.
        /// </summary>
        public async Task<BioManualValidationAnalyst> GetRequiredAnalystAndAuthorizeAsync(Guid analystId) {
            var analyst = await dbContext.BioManualValidationAnalysts
                .AsNoTracking()
                .FirstOrDefaultAsync(a => a.Id == analystId);
            if (analyst is null) {
                throw new ApiException(
                    ErrorCodesV2.ResourceNotFound,
                    $"Manual validation analyst not found: {analystId}"
                );
            }
            await authorizationService.RequirePermissionAsync(
                requestContext.User,
                analyst,
                Permissions.ManageBioManualValidation
            );
            return analyst;
        }

        public async Task<BioManualValidationAnalystDetailsModel> GetAsync(
            Guid analystId,
            BioManualValidationStatsSearchParams searchParams
        ) {
            var analyst = await GetRequiredAnalystAndAuthorizeAsync(analystId);
            // The caller's params object is replaced by the one ValidatePeriod builds from the two
            // dates, and only that object reaches GetAnalystRowsAsync.
            searchParams = statsService.ValidatePeriod(searchParams.StartDate, searchParams.EndDate);
            var rows = await statsService.GetAnalystRowsAsync(analyst.Id, searchParams);
            // The rows split into the analyst's stats in the analyst role and in the manager role.
            var (asAnalyst, asManager) = rows;

            return new BioManualValidationAnalystDetailsModel() {
                AnalystId = analyst.Id,
                UserId = analyst.UserId,
                Status = analyst.Status,
                DateStatusChanged = analyst.DateStatusChanged,
                Roles = await getCurrentRolesAsync(analyst),
                AsAnalyst = asAnalyst,
                AsManager = asManager,
            };
        }

        public async Task<PaginatedSearchResponse<BioManualValidationAnalystStatusChangeModel>> ListStatusChangesAsync(
            Guid analystId,
            BioManualValidationAnalystListSearchParams searchParams
        ) {
            var analyst = await GetRequiredAnalystAndAuthorizeAsync(analystId);
            // Validation runs before any query. The bounds come back as UTC DateTime values so
            // they can be compared with the DateUtc column.
            var (start, end) = validateListParams(searchParams);

            var query = dbContext.BioManualValidationAnalystStatusChanges
                .AsNoTracking()
                .Where(c => c.AnalystId == analyst.Id)
                .Where(c => c.DateUtc >= start && c.DateUtc < end);

            // The count is taken before Skip and Take, so the total covers every match in the
            // period, not just the returned page.
            var totalCount = await query.CountAsync();

            var changes = await query
                .OrderByDescending(c => c.DateUtc)
                .ThenByDescending(c => c.Id)
                .Skip(searchParams.Offset)
                .Take(searchParams.Limit)
                .Select(c => new {
                    c.Id,
                    c.DateUtc,
                    c.FromStatusCode,
                    c.ToStatusCode,
                    c.ReasonCode,
                })
                .ToListAsync();

            var items = changes
                .Select(c => new BioManualValidationAnalystStatusChangeModel() {
                    Id = c.Id,
                    Date = new DateTimeOffset(DateTime.SpecifyKind(c.DateUtc, DateTimeKind.Utc)),
                    FromStatus = !string.IsNullOrWhiteSpace(c.FromStatusCode)
                        ? EnumEncoding.GetValue<BioManualValidationAnalystStatuses>(c.FromStatusCode.Trim())
                        : null,
                    ToStatus = EnumEncoding.GetValue<BioManualValidationAnalystStatuses>(c.ToStatusCode.Trim()),
                    Reason = EnumEncoding.GetValue<BioManualValidationAnalystStatusChangeReasons>(c.ReasonCode.Trim()),
                })
                .ToList();

            return new PaginatedSearchResponse<BioManualValidationAnalystStatusChangeModel>(
                items,
                totalCount
            );
        }

        public async Task<PaginatedSearchResponse<BioManualValidationAnalystAnalysisModel>> ListAnalysesAsync(
            Guid analystId,
            BioManualValidationAnalystListSearchParams searchParams
        ) {
            var analyst = await GetRequiredAnalystAndAuthorizeAsync(analystId);
            // Period and paging checks for this list happen inside the stats service. This method
            // adds the authorization and copies each item into the analyst-facing model, keeping
            // the total count.
            var response = await statsService.ListAnalysesAsync(analyst.Id, searchParams);

            var items = response.Items
                .Select(i => new BioManualValidationAnalystAnalysisModel() {
                    Id = i.Id,
                    SubscriptionId = i.SubscriptionId,
                    BioSessionId = i.BioSessionId,
                    DateStarted = i.DateStarted,
                    DateEnded = i.DateEnded,
                    Role = i.Role,
                    Outcome = i.Outcome,
                    Duration = i.Duration,
                    Slot = i.Slot,
                })
                .ToList();

            return new PaginatedSearchResponse<BioManualValidationAnalystAnalysisModel>(
                items,
                response.TotalCount
            );
        }

        private (DateTime Start, DateTime End) validateListParams(
            BioManualValidationAnalystListSearchParams searchParams
        ) {
            // Both returned dates are dereferenced with !, which relies on ValidatePeriod always
            // filling them. ValidatePaging is called only for its checks, and its result is not
            // used.
            var periodParams = statsService.ValidatePeriod(searchParams.StartDate, searchParams.EndDate);
            statsService.ValidatePaging(searchParams.Offset, searchParams.Limit);
            // UtcDateTime shifts by the offset, so a start of 10:00 at +02:00 becomes 08:00 UTC.
            return (periodParams.StartDate!.Value.UtcDateTime, periodParams.EndDate!.Value.UtcDateTime);
        }

        private async Task<List<BioManualValidationRoles>> getCurrentRolesAsync(BioManualValidationAnalyst analyst) {
            var user = await dbContext.Users
                .AsNoTracking()
                .FirstOrDefaultAsync(u => u.Id == analyst.UserId);
            // A user row that cannot be found yields an empty role list instead of an error.
            if (user is null) {
                return new List<BioManualValidationRoles>();
            }

            // Permissions are derived only from the user's root roles, with an empty first
            // argument, at the root subscription level.
            var permissions = roleAuthorizationService.GetSubscriptionPermissions(
                [], user.AllRootRoles, SubscriptionSpecifier.Root
            ).ToList();
            // Manager short-circuits: a user holding the manage-managers permission gets only
            // Manager, even if it can also run validation. Otherwise the list holds Analyst or
            // nothing.
            if (permissions.Contains(Permissions.ManageBioManualValidationManagers)) {
                return new List<BioManualValidationRoles> { BioManualValidationRoles.Manager };
            }
            var roles = new List<BioManualValidationRoles>();
            if (permissions.Contains(Permissions.RunBioManualValidation)) {
                roles.Add(BioManualValidationRoles.Analyst);
            }
            return roles;
        }
    }
}
