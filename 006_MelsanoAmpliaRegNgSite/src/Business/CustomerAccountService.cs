/*
 * Manages customer accounts that belong to a certification authority: create, lookup by name,
 * rename, enable or disable, and delete. Names must be unique within one authority, and
 * customerAccountRepository checks this. Conflicts and deletions blocked by orders throw
 * ApiException rather than returning a failure. Create, rename and the enable/disable actions
 * record an event through entitiesRepository before saving. New IDs come from the COMB provider.
 */
using Melsano.Spa.Engine;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorities.CertificationAuthorities;
using Melsano.AmpliaRegNg.Api.CustomerAccounts;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using RT.Comb;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business {
  public class CustomerAccountService {
    private readonly AppDbContext dbContext;
    private readonly ICombProvider combProvider;
    private readonly EntitiesRepository entitiesRepository;
    private readonly CustomerAccountRepository customerAccountRepository;
    private readonly Abstractions.ITimeProvider timeProvider;

    public CustomerAccountService(AppDbContext dbContext, ICombProvider combProvider, EntitiesRepository entitiesRepository, CustomerAccountRepository customerAccountRepository, Abstractions.ITimeProvider timeProvider) {
      this.dbContext = dbContext;
      this.combProvider = combProvider;
      this.entitiesRepository = entitiesRepository;
      this.customerAccountRepository = customerAccountRepository;
      this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Creates a new customer account
    /// </summary>
    public async Task<CustomerAccountCreateResponse> CreateAsync(CertificationAuthority certificationAuthority, CustomerAccountBaseRequest request, User user) {
      // Uniqueness is scoped to this authority, so two authorities may each have an account with
      // the same name.
      var isNameAvailable = await customerAccountRepository.IsNameAvailableAsync(certificationAuthority.Id, request.Name);
      if (!isNameAvailable) {
        throw new ApiException(ErrorCodes.CustomerAccountNameAlreadyTaken, $"Customer account {request.Name} has name already been taken");
      }

      // The ID comes from combProvider.Create rather than Guid.NewGuid.
      CustomerAccount customerAccount = new CustomerAccount {
        Id = combProvider.Create(),
        Name = request.Name,
        CertificationAuthorityId = certificationAuthority.Id,
        CreationDate = timeProvider.Now,
        UpdateDate = timeProvider.Now
      };

      entitiesRepository.AddEvent(user, EventTypes.CustomerAccountCreate, customerAccount);

      dbContext.CustomerAccounts.Add(customerAccount);
      await dbContext.SaveChangesAsync();

      return new CustomerAccountCreateResponse() {
        Id = customerAccount.Id
      };
    }

    public async Task<CustomerAccount?> GetByNameIfExistsAsync(CertificationAuthority certificationAuthority, string name) {
      // The lookup compares the stored NormalizedName with name.DbNormalize(), restricted to this
      // authority. It returns null when nothing matches.
      return await dbContext.CustomerAccounts.Where(ca => ca.CertificationAuthorityId == certificationAuthority.Id && ca.NormalizedName == name!.DbNormalize()).FirstOrDefaultAsync();
    }

    public async Task UpdateAsync(CustomerAccount customerAccount, CustomerAccountBaseRequest request, User user) {
      // The account's own ID is passed so that keeping its current name is not counted as a
      // conflict with itself.
      var isNameAvailable = await customerAccountRepository.IsNameAvailableAsync(customerAccount.CertificationAuthorityId, request.Name, customerAccount.Id);
      if (!isNameAvailable) {
        throw new ApiException(ErrorCodes.CustomerAccountNameAlreadyTaken, $"Customer account {request.Name} has name already been taken");
      }

      // An unchanged name skips the event, the UpdateDate change and the save entirely.
      if (customerAccount.Name != request.Name) {
        customerAccount.Name = request.Name;
        customerAccount.UpdateDate = timeProvider.Now;
        entitiesRepository.AddEvent(user, EventTypes.CustomerAccountUpdate, customerAccount);
        await dbContext.SaveChangesAsync();
      }
    }

    public async Task CreateActionAsync(CustomerAccount customerAccount, CustomerAccountActionRequest request, User user) {
      // Each action does nothing if the account is already in the target state. For example,
      // enabling an enabled account records no event, although SaveChangesAsync below still runs.
      switch (request.Type) {
        case CustomerAccountActionTypes.Enable:
          if (customerAccount.IsDisabled) {
            customerAccount.IsDisabled = false;
            customerAccount.UpdateDate = timeProvider.Now;
            entitiesRepository.AddEvent(user, EventTypes.CustomerAccountEnable, customerAccount, request.Description);
          }
          break;
        case CustomerAccountActionTypes.Disable:
          if (!customerAccount.IsDisabled) {
            customerAccount.IsDisabled = true;
            customerAccount.UpdateDate = timeProvider.Now;
            entitiesRepository.AddEvent(user, EventTypes.CustomerAccountDisable, customerAccount, request.Description);
          }
          break;
        default:
          // An unknown action type throws before anything is saved.
          throw new NotImplementedException($"Invalid customer account action {request.Type}");
      }

      await dbContext.SaveChangesAsync();
    }

    public async Task DeleteAsync(CustomerAccount customerAccount) {
      // The order check runs before Remove, so an account with orders is never detached from the
      // context.
      if (await customerAccountRepository.HasOrdersAsync(customerAccount)) {
        throw new ApiException(ErrorCodes.OrderRequiredError, "Cannot delete customer account with orders");
      }

      dbContext.CustomerAccounts.Remove(customerAccount);
      await dbContext.SaveChangesAsync();
    }

  }
}
