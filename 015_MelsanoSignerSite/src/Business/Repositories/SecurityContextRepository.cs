/*
 * Reads, pages, creates and updates security contexts, and turns request flags into authentication
 * type and standard PKI values. Lookups throw an API error carrying the id when nothing matches,
 * and summaries come from the model converter. Create and Update only add or change tracked
 * entities, so the caller must save the database context for the changes to persist.
 */
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.SecurityContexts;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class SecurityContextRepository
    {
        private readonly AppDbContext dbContext;
        private readonly ExceptionBuilder exception;
        private readonly ModelConverter mc;
        private readonly ITimeService timeService;

        public SecurityContextRepository(AppDbContext dbContext, ExceptionBuilder exception, ModelConverter mc, ITimeService timeService)
        {
            this.dbContext = dbContext;
            this.exception = exception;
            this.mc = mc;
            this.timeService = timeService;
        }

        /// <summary>
        /// With ignoreFilters set, the global query filters configured on the context are skipped,
        /// so rows those filters would hide can still be found.
        /// </summary>
        public async Task<SecurityContext> SelectByIdAsync(Guid id, bool ignoreFilters = false)
        {
            var query = dbContext.SecurityContexts.AsQueryable();
            if (ignoreFilters)
                query = query.IgnoreQueryFilters();

            var bp = await query.FirstOrDefaultAsync(bp => bp.Id == id);

            return bp ??
                   throw exception.Api(ErrorCodes.SECURITY_CONTEXT_NOT_FOUND, new { SecurityContextId = id });
        }

        /// <summary>
        /// Shares the not-found error of SelectByIdAsync, so it never returns a null summary.
        /// </summary>
        public async Task<SecurityContextSummary> SelectSummaryByIdAsync(Guid id, bool ignoreFilters = false)
        {
            var bp = await SelectByIdAsync(id, ignoreFilters);
            return mc.ToSummary(bp);
        }

        public async Task<PaginatedSearchResponse<SecurityContextSummary>> ListAsync(
            PaginatedSearchParams searchParams)
        {
            // Ordering by display order gives stable pages; the count runs over the full table,
            // not the page.
            var query = dbContext.SecurityContexts.OrderBy(s => s.DisplayOrder);

            var count = await query.CountAsync();
            // Example: with 35 rows, Offset 20 and Limit 10 return rows 21 to 30 while count stays
            // 35.
            var bps = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();
            // The list is already loaded, but this projection is deferred, so the conversion runs
            // when the response is enumerated.
            var summaries = bps.Select(i => mc.ToSummary(i));

            return new PaginatedSearchResponse<SecurityContextSummary>(summaries, count);
        }

        public SecurityContext Create(SecurityContextData data)
        {
            // The entity gets a fresh id and a separate fresh trust arbitrator storage id; both
            // dates are read from the time service, which keeps them testable.
            var entity = new SecurityContext
            {
                Id = Guid.NewGuid(),
                Name = data.Name,
                AuthenticationTypes = GetAuthenticationTypes(data.AuthenticationTypes),
                EnglishName = data.EnglishName,
                PortugueseName = data.PortugueseName,
                SpanishName = data.SpanishName,
                CreationDate = timeService.GetDateNow(),
                UpdateDate = timeService.GetDateNow(),
                TrustArbitratorStorageId = Guid.NewGuid(),
                DisplayOrder = data.DisplayOrder,
                RequireLivenessOnSelfieAuthentication = data.RequireLivenessOnSelfieAuthentication,
                RequireLivenessOnDatavalidAuthentication = data.RequireLivenessOnDatavalidAuthentication
            };
             
            // Adding only starts tracking; no row is written until the context is saved.
            dbContext.SecurityContexts.Add(entity);
            return entity;
        }

        /// <summary>
        /// Id, creation date and trust arbitrator storage id are left unchanged, so only the
        /// editable fields and the update date move.
        /// </summary>
        public void Update(SecurityContext securityContext, SecurityContextData data)
        {
            securityContext.Name = data.Name;
            securityContext.EnglishName = data.EnglishName;
            securityContext.PortugueseName = data.PortugueseName;
            securityContext.SpanishName = data.SpanishName;
            securityContext.DisplayOrder = data.DisplayOrder;
            securityContext.AuthenticationTypes = GetAuthenticationTypes(data.AuthenticationTypes);
            securityContext.UpdateDate = timeService.GetDateNow();
            securityContext.RequireLivenessOnDatavalidAuthentication = data.RequireLivenessOnDatavalidAuthentication;
            securityContext.RequireLivenessOnSelfieAuthentication = data.RequireLivenessOnSelfieAuthentication;
        }

        /// <summary>
        /// Each dictionary key is a predicate over one flag of the model, and its value is the
        /// matching enum value; a type is returned only when its flag is true.
        /// </summary>
        public IEnumerable<AuthenticationTypes> GetAuthenticationTypes(AuthenticationTypesModel authentication)
        {
            var dict = new Dictionary<Func<AuthenticationTypesModel, bool>, AuthenticationTypes>
            {
                { auth => auth.Whatsapp, AuthenticationTypes.WHATSAPP },
                { auth => auth.Selfie, AuthenticationTypes.SELFIE },
                { auth => auth.SMS, AuthenticationTypes.SMS },
                { auth => auth.Otp, AuthenticationTypes.OTP },
                { auth => auth.Datavalid, AuthenticationTypes.DATAVALID },
                { auth => auth.Email, AuthenticationTypes.EMAIL },
                { auth => auth.Pix, AuthenticationTypes.PIX },
                { auth => auth.Liveness, AuthenticationTypes.LIVENESS },
                { auth => auth.IdScan, AuthenticationTypes.IDSCAN },
            };
            
            // The result is a deferred sequence, so the predicates run each time it is enumerated.
            // Example: with only Selfie and Email set, it yields SELFIE and EMAIL; with no flags
            // set, it is empty.
            return dict
                .Where(at => at.Key(authentication))
                .Select(at => at.Value);
        }
        
        /// <summary>
        /// Checks the flags in a fixed order and adds one value per true flag, so all false gives
        /// an empty list; the Fendavan flag maps to FendaVan.
        /// </summary>
        public List<JsonStandardPkis> GetStandardPkis(StandardPkisModel pkis)
        {
            var standardPkis = new List<JsonStandardPkis>();
            if (pkis.Brazil)
                standardPkis.Add(JsonStandardPkis.Brazil);
            if (pkis.Italy)
                standardPkis.Add(JsonStandardPkis.Italy);
            if (pkis.Peru)
                standardPkis.Add(JsonStandardPkis.Peru);
            if (pkis.Fendavan)
                standardPkis.Add(JsonStandardPkis.FendaVan);
            if (pkis.System)
                standardPkis.Add(JsonStandardPkis.System);
            if (pkis.RegistroCivil)
                standardPkis.Add(JsonStandardPkis.RegistroCivil);

            return standardPkis;
        }
    }
}
