/*
 * Reads service places for the API: one method runs a filtered, paged search and two others fetch
 * a single place by id. The search builds an IQueryable step by step, counts the matches, then
 * fetches one page and passes each entity to the shared ModelConverter to build response models.
 * The two by-id lookups differ only in how much related data they load. Both throw an ApiException
 * with ServicePlaceNotFound rather than returning null.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.ServicePlaces;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories
{
    public class ServicePlaceRepository
    {
        private readonly AppDbContext dbContext;
        private readonly ModelConverter mc;
        public ServicePlaceRepository(AppDbContext dbContext, ModelConverter mc)
        {
            this.dbContext = dbContext;
            this.mc = mc;
        }

        public async Task<PaginatedSearchResponse<ServicePlacePaginatedSearchModel>> SelectPaginatedAsync(ServicePlaceSearchParams searchParams)
        {
            // Every search is scoped to one certification authority through the place's
            // registration authority. WithFilter from the search params is applied before the
            // optional filters below.
            IQueryable<ServicePlace> query = dbContext.ServicePlaces
                .Include(sp => sp.RegistrationAuthority)
                .Where(sp => sp.RegistrationAuthority!.CertificationAuthorityId == searchParams.CertificationAuthorityId)
                .WithFilter(searchParams);

            if (searchParams.RegistrationAuthorityId.HasValue)
            {
                query = query.Where(sp => sp.RegistrationAuthorityId == searchParams.RegistrationAuthorityId);
            }

            // A null or empty string filter is skipped, so an empty value means no restriction
            // rather than a match on empty.
            if (!String.IsNullOrEmpty(searchParams.RegistrationAuthorityCnpj))
            {
                query = query.Where(sp => sp.RegistrationAuthority!.Cnpj == searchParams.RegistrationAuthorityCnpj);
            }

            if (!String.IsNullOrEmpty(searchParams.RegulationProcessNumber))
            {
                query = query.Where(sp => sp.RegulationProcessNumber == searchParams.RegulationProcessNumber);
            }

            if (!String.IsNullOrEmpty(searchParams.RegulationOfficeNumber))
            {
                query = query.Where(sp => sp.RegulationOfficeNumber == searchParams.RegulationOfficeNumber);
            }

            if (searchParams.Type.HasValue)
            {
                // The code is computed once outside the lambda, so the query compares TypeCode
                // against a plain captured value.
                var searchTypeCode = searchParams.Type.Value.GetCode();
                query = query.Where(sp => sp.TypeCode == searchTypeCode);
            }

            // The count runs before Skip and Take, so the total covers all matches and not just
            // the returned page; e.g. 45 matches with Offset 40 and Limit 20 give a count of 45
            // and 5 models.
            var count = await query.CountAsync();

            // Conversion runs in memory after ToListAsync. The Select stays lazy, so mc is only
            // called when the response's models are enumerated.
            var models = (await query
                .Skip(searchParams.Offset)
                .Take(searchParams.Limit)
                .ToListAsync())
                .Select(sp => mc.ToPaginatedSearchModel(sp));

            return new PaginatedSearchResponse<ServicePlacePaginatedSearchModel>(
                models,
                count
            );
        }

        public async Task<ServicePlace> SelectByIdAsync(Guid id)
        {
            // Loads the registration authority with its legal representant and certification
            // authority, plus the responsible, for callers that need the full graph.
            ServicePlace? servicePlace = await dbContext.ServicePlaces
                .Include(sp => sp.RegistrationAuthority).ThenInclude(ra => ra.LegalRepresentant)
                .Include(sp => sp.RegistrationAuthority).ThenInclude(ra => ra.CertificationAuthority)
                .Include(sp => sp.Responsible)
                .Where(sp => sp.Id == id)
                .FirstOrDefaultAsync();

            if (servicePlace == null)
            {
                throw new ApiException(ErrorCodes.ServicePlaceNotFound, $"Service place '{id}' not found");
            }

            return servicePlace;
        }

        public async Task<ServicePlace> SelectSimpleByIdAsync(Guid id)
        {
            // Loads the entity alone, without navigation properties, for callers that need only
            // its own columns.
            ServicePlace? servicePlace = await dbContext.ServicePlaces
                .Where(sp => sp.Id == id)
                .FirstOrDefaultAsync();

            if (servicePlace == null)
            {
                throw new ApiException(ErrorCodes.ServicePlaceNotFound, $"Service place '{id}' not found");
            }

            return servicePlace;
        }

    }
}
