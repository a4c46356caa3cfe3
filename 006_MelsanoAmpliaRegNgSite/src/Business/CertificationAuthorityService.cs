/*
 * Creates and updates certification authority records after checking that the CNPJ is unique and
 * that any Amplia CA link is unused locally and exists in the remote Amplia service. Most
 * validation failures go back in the response object, as Failure or CommonFailure, rather than
 * being thrown. The exception is UpdateAsync refusing to change an Amplia link once it is set.
 * validateBaseRequestAsync serves both paths: a null authority means creation, and a non-null one
 * means update. Each successful path records an event, saves the context and only then refreshes
 * the subscription cache for that authority.
 */
using Melsano.Amplia.Api.CAs;
using Melsano.Amplia.Client;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorities.CertificationAuthorities;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using RT.Comb;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business {
  public class CertificationAuthorityService {
    private readonly AppDbContext dbContext;
    private readonly AuthorityService authorityService;
    private readonly IAmpliaService ampliaService;
    private readonly SubscriptionService subscriptionService;
    private readonly EntitiesRepository entitiesRepository;
    private readonly ICombProvider combProvider;
    private readonly Abstractions.ITimeProvider timeProvider;

    public CertificationAuthorityService(AppDbContext dbContext, AuthorityService authorityService, IAmpliaService ampliaService,
                                         SubscriptionService subscriptionService, EntitiesRepository entitiesRepository, ICombProvider combProvider, Abstractions.ITimeProvider timeProvider) {
      this.dbContext = dbContext;
      this.authorityService = authorityService;
      this.ampliaService = ampliaService;
      this.subscriptionService = subscriptionService;
      this.entitiesRepository = entitiesRepository;
      this.combProvider = combProvider;
      this.timeProvider = timeProvider;
    }


    /// <summary>
    /// Returns the first failure found, or null. On update, the duplicate query leaves out the
    /// authority itself. So if authority X already holds Amplia ID A and the request sends A again,
    /// X does not count as its own duplicate.
    /// </summary>
    private async Task<CertificationAuthorityFailure?> validateBaseRequestAsync(CertificationAuthorityBaseRequest request, CertificationAuthority? certificationAuthority = null) {
      if (request.AmpliaCaId != null) {
        bool duplicated = await dbContext.CertificationAuthorities
                                         .Where(ca => ca.AmpliaCaId == request.AmpliaCaId)
                                         .Where(ca => certificationAuthority == null || ca.Id != certificationAuthority.Id)
                                         .AnyAsync();
        if (duplicated) {
          return CertificationAuthorityFailure.AmpliaCaIdAlreadyRegistered;
        }

        // The lookup runs on create, and on update only when the ID differs.
        if (certificationAuthority == null || certificationAuthority.AmpliaCaId != request.AmpliaCaId) {
          try {
            // The call only proves that the CA exists, and its result is discarded. A not-found
            // AmpliaException becomes AmpliaCaIdNotFound, and any other exception propagates to
            // the caller.
            await ampliaService.GetCAAsync((Guid)request.AmpliaCaId);
            if (certificationAuthority != null) {
              // Because UpdateAsync rejects changing an existing link, this assignment only takes
              // effect when the stored ID was null. For example, a stored null and a requested A
              // pass the earlier check and the lookup, and the authority then holds A.
              certificationAuthority.AmpliaCaId = request.AmpliaCaId!;
            }
          }
          catch (AmpliaException exc) when (exc.Code == Amplia.Api.ErrorCodes.CertificationAuthorityNotFound) {
            return CertificationAuthorityFailure.AmpliaCaIdNotFound;
          }
        }
      }
      // A request with no Amplia CA ID has nothing to validate here and always passes.
      return null;
    }

    public async Task<CertificationAuthorityResponse> CreateAsync(CertificationAuthorityCreateRequest request, User user) {

      var response = new CertificationAuthorityResponse();

      // The CNPJ check runs first, so a request with both a duplicate CNPJ and a bad Amplia ID
      // reports only CnpjAlreadyRegistered.
      if (await authorityService.HasDuplicatedCnpjAsync(request.Cnpj)) {
        response.CommonFailure = AuthorityFailure.CnpjAlreadyRegistered;
        return response;
      }

      var validationFailure = await validateBaseRequestAsync(request);
      if (validationFailure != null) {
        response.Failure = validationFailure;
        return response;
      }

      // A new authority starts Inactive, with fresh IDs for its Responsible and LegalRepresentant
      // records.
      CertificationAuthority certificationAuthority = new CertificationAuthority {
        Id = Guid.NewGuid(),
        Cnpj = request.Cnpj,
        AmpliaCaId = request.AmpliaCaId,
        Responsible = new Responsible() {
          Id = Guid.NewGuid()
        },
        LegalRepresentant = new LegalRepresentant() {
          Id = Guid.NewGuid()
        },
        Status = SubscriptionStatus.Inactive,
        CreationDate = timeProvider.Now,
        UpdateDate = timeProvider.Now,
        AllowConfirmationSegregation = request.AllowConfirmationSegregation
      };
      // FillCreateAsync can report problems through response.CommonFailure. This is checked before
      // the entity is added to the context or any event is recorded.
      await authorityService.FillCreateAsync(certificationAuthority, request, response);
      if (response.CommonFailure != null) {
        return response;
      }

      entitiesRepository.AddEvent(user, EventTypes.CertificationAuthorityCreate, certificationAuthority);

      dbContext.CertificationAuthorities.Add(certificationAuthority);
      await dbContext.SaveChangesAsync();
      // The cache refresh runs only after SaveChangesAsync has returned.
      await subscriptionService.RefreshCachedAsync(certificationAuthority.Id);

      response.Id = certificationAuthority.Id;
      response.Success = true;

      return response;
    }

    public async Task<CertificationAuthorityResponse> UpdateAsync(CertificationAuthority certificationAuthority, CertificationAuthorityBaseRequest request, User user) {

      var response = new CertificationAuthorityResponse {
        Id = certificationAuthority.Id,
      };

      // This runs before any field of the authority is touched.
      subscriptionService.ValidateCanUpdate(certificationAuthority);

      // Once an authority is linked, the request must repeat the same ID. Sending null or a
      // different ID throws. An authority with no link may gain one.
      if (certificationAuthority.AmpliaCaId != null && certificationAuthority.AmpliaCaId != request.AmpliaCaId) {
        throw new ApiException(ErrorCodes.EntityNotFound, "Amplia certification authority ID cannot be changed");
      }

      var validationFailure = await validateBaseRequestAsync(request, certificationAuthority);
      if (validationFailure != null) {
        response.Failure = validationFailure;
        return response;
      }

      await authorityService.FillUpdateAsync(certificationAuthority, request, response);

      // This flag is set on the tracked entity even when CommonFailure is about to be returned,
      // but that path does not save.
      certificationAuthority.AllowConfirmationSegregation = request.AllowConfirmationSegregation;

      if (response.CommonFailure != null) {
        return response;
      }

      // UpdateDate moves only after every validation has passed.
      certificationAuthority.UpdateDate = timeProvider.Now;

      entitiesRepository.AddEvent(user, EventTypes.CertificationAuthorityUpdate, certificationAuthority);
      await dbContext.SaveChangesAsync();
      await subscriptionService.RefreshCachedAsync(certificationAuthority.Id);

      response.Success = true;

      return response;
    }
  }
}
