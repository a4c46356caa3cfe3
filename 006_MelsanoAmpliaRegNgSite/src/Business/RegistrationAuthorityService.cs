/*
 * Creates and updates registration authority records. Each operation lets AuthorityService fill
 * and validate the common authority fields, copies the confirmation settings itself, then adds an
 * event, saves through the EF Core context and refreshes the subscription cache for that id. A
 * failure that AuthorityService reports in the response's CommonFailure is returned before the
 * event, the save or the refresh. Create first rejects a duplicated CNPJ, and update first passes
 * the entity to SubscriptionService.ValidateCanUpdate.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorities.CertificationAuthorities;
using Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;
using Melsano.Abstractions;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public class RegistrationAuthorityService
    {
        private readonly AppDbContext dbContext;
        private readonly SubscriptionService subscriptionService;
        private readonly AuthorityService authorityService;
        private readonly EntitiesRepository entitiesRepository;
        private readonly ITimeProvider timeProvider;

        public RegistrationAuthorityService(AppDbContext dbContext, SubscriptionService subscriptionService, AuthorityService authorityService, EntitiesRepository entitiesRepository, ITimeProvider timeProvider)
        {
            this.dbContext = dbContext;
            this.subscriptionService = subscriptionService;
            this.authorityService = authorityService;
            this.entitiesRepository = entitiesRepository;
            this.timeProvider = timeProvider;
        }
        /// <summary>
        /// Copies only the settings that create and update requests share; AuthorityService fills
        /// the other fields.
        /// </summary>
        void fillWithBaseRequest(RegistrationAuthority registrationAuthority, RegistrationAuthorityBaseRequest request)
        {
            registrationAuthority.Note = request.Note;
            registrationAuthority.AllowConfirmationAgents = request.AllowConfirmationAgents;
            registrationAuthority.AllowConfirmationHelp = request.AllowConfirmationHelp;
            registrationAuthority.ConfirmationAlwaysRequired = request.ConfirmationAlwaysRequired;
        }
        public async Task<RegistrationAuthorityResponse> CreateAsync(RegistrationAuthorityCreateRequest request, User user)
        {
            var response = new RegistrationAuthorityResponse();

            // This check runs before any entity is built, so a repeated CNPJ returns a response
            // with Success false and no Id.
            var hasDuplicatedCnpj = await authorityService.HasDuplicatedCnpjAsync(request.Cnpj);
            if (hasDuplicatedCnpj)
            {
                response.CommonFailure = AuthorityFailure.DuplicatedCnpj;
                return response;
            }

            // The nested responsible and legal representative get their own new ids. Status starts
            // at Starting. The two dates come from separate reads of the time provider.
            var registrationAuthority = new RegistrationAuthority()
            {
                Id = Guid.NewGuid(),
                CertificationAuthorityId = request.CertificationAuthorityId,
                Cnpj = request.Cnpj,
                Responsible = new Responsible()
                {
                    Id = Guid.NewGuid(),
                },
                LegalRepresentant = new LegalRepresentant()
                {
                    Id = Guid.NewGuid(),
                },
                Status = SubscriptionStatus.Starting,
                CreationDate = timeProvider.Now,
                UpdateDate = timeProvider.Now
            };

            // FillCreateAsync may set CommonFailure on the response. The base settings are still
            // copied, but the check below returns before anything is added or saved.
            await authorityService.FillCreateAsync(registrationAuthority, request, response);
            fillWithBaseRequest(registrationAuthority, request);

            if (response.CommonFailure.HasValue)
            {
                return response;
            }

            // This is only reached when no failure was set. The cache refresh waits for
            // SaveChangesAsync to complete.
            entitiesRepository.AddEvent(user, EventTypes.RegistrationAuthorityCreate, registrationAuthority);
            dbContext.RegistrationAuthorities.Add(registrationAuthority);
            await dbContext.SaveChangesAsync();
            await subscriptionService.RefreshCachedAsync(registrationAuthority.Id);

            response.Id = registrationAuthority.Id;
            response.Success = true;
            return response;
        }
        public async Task<RegistrationAuthorityResponse> UpdateAsync(RegistrationAuthority registrationAuthority, RegistrationAuthorityBaseRequest request, User user)
        {
            // The Id is set up front, so a failure response still names the authority.
            var response = new RegistrationAuthorityResponse() { Id = registrationAuthority.Id };

            // This is called before any field is changed, and its outcome is not read here.
            this.subscriptionService.ValidateCanUpdate(registrationAuthority);

            // FillUpdateAsync writes directly onto the passed entity and may set CommonFailure.
            // The base settings are copied either way.
            await authorityService.FillUpdateAsync(registrationAuthority, request, response);
            fillWithBaseRequest(registrationAuthority, request);

            if (response.CommonFailure.HasValue)
            {
                return response;
            }

            entitiesRepository.AddEvent(user, EventTypes.RegistrationAuthorityUpdate, registrationAuthority);

            // UpdateDate only changes once no failure has been reported.
            registrationAuthority.UpdateDate = timeProvider.Now;

            await dbContext.SaveChangesAsync();
            // The refresh runs after the save has completed.
            await subscriptionService.RefreshCachedAsync(registrationAuthority.Id);
            
            response.Success = true;
            return response;
        }
    }
}
