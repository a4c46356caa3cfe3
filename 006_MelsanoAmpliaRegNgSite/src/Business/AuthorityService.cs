using Melsano.Spa.Engine.Services;
using Grant.Id.Client;
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Audit.Api.Organizations;
using Melsano.Audit.Client;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business;

public class AuthorityService
{
	private readonly AppDbContext dbContext;
	private readonly SubscriptionAccessService subscriptionAccessService;
	private readonly UserRepository userRepository;
	private readonly EntitiesRepository entitiesRepository;
	private readonly Melsano.Abstractions.ITimeProvider timeProvider;
	private readonly RequestContext requestContext;
	private readonly IAuditService auditService;
	private readonly SubscriptionAccessRepository subscriptionAccessRepository;
	private readonly IOptions<AuditOptions> auditOptions;
	private readonly BlobStorage blobStorage;
	private readonly CertificationAuthorityRepository certificationAuthorityRepository;
	private readonly RegistrationAuthorityRepository registrationAuthorityRepository;

	public AuthorityService(AppDbContext dbContext, SubscriptionAccessService subscriptionAccessService, UserRepository userRepository, EntitiesRepository entitiesRepository, Melsano.Abstractions.ITimeProvider timeProvider, RequestContext requestContext, IAuditService auditService, SubscriptionAccessRepository subscriptionAccessRepository, IOptions<AuditOptions> auditOptions, BlobStorage blobStorage, CertificationAuthorityRepository certificationAuthorityRepository, RegistrationAuthorityRepository registrationAuthorityRepository)
	{
		this.dbContext = dbContext;
		this.subscriptionAccessService = subscriptionAccessService;
		this.userRepository = userRepository;
		this.entitiesRepository = entitiesRepository;
		this.timeProvider = timeProvider;
		this.requestContext = requestContext;
		this.auditService = auditService;
		this.subscriptionAccessRepository = subscriptionAccessRepository;
		this.auditOptions = auditOptions;
		this.blobStorage = blobStorage;
		this.certificationAuthorityRepository = certificationAuthorityRepository;
		this.registrationAuthorityRepository = registrationAuthorityRepository;
	}
	public async Task FillCreateAsync(Entities.Authority authority, AuthorityBaseRequest request, AuthorityBaseResponse response)
	{
		// The coordinator is loaded before the logo copy. The logo is stored before the base
		// fields and coordinator access are filled.
		User coordinator = await userRepository.SelectByIdAsync(request.Coordinator.UserId);
		BlobStorageFolders logoFolder = getAuthorityLogoFolder(authority);
		await fillLogoBaseAsync(authority, request, logoFolder);
		await fillBaseAsync(authority, request, response, coordinator);
	}
	public async Task FillUpdateAsync(Entities.Authority authority, AuthorityBaseRequest request, AuthorityBaseResponse response)
	{
		SubscriptionAccess currentCoordinatorAccess = await SelectCoordinatorAccessAsync(authority);
		User currentCoordinator = currentCoordinatorAccess.Agent as User;
		User newCoordinator;
		if (request.Coordinator.UserId != currentCoordinator.Id)
		{
			newCoordinator = await userRepository.SelectByIdAsync(request.Coordinator.UserId);
			// The outgoing coordinator keeps every other role and loses only Coordinator. Any
			// failure aborts before the logo or fields are touched.
			var SubAccessFailure = await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(currentCoordinator, authority, currentCoordinatorAccess.Roles.Where(r => r != Api.Roles.Coordinator), true, null);
			if (SubAccessFailure != null)
				throw new Exception($"Unexpected sub access update failure: {SubAccessFailure}");
		}
		else
			newCoordinator = currentCoordinator;
		BlobStorageFolders logoFolder = getAuthorityLogoFolder(authority);

		await fillLogoUpdateAsync(authority, request, logoFolder);
		await fillBaseAsync(authority, request, response, newCoordinator);
	}
	private BlobStorageFolders getAuthorityLogoFolder(Entities.Authority authority)
	{
		if (authority is CertificationAuthority)
			return BlobStorageFolders.CertificationAuthorityLogos;
		return BlobStorageFolders.RegistationAuthorityLogos;
	}
	private async Task fillLogoBaseAsync(Entities.Authority authority, AuthorityBaseRequest request, BlobStorageFolders logoFolder)
	{
		if (request.Logo?.Id != null)
			await blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.Logo!.Id, logoFolder, request.Logo!.Id);

		// These are assigned even when the request has no logo. That is what clears the fields
		// when a logo is removed.
		authority.LogoMimeType = request.Logo?.ContentType;
		authority.LogoName = request.Logo?.Name;
		authority.LogoStorageId = request.Logo?.Id;
	}
	private async Task fillLogoUpdateAsync(Entities.Authority authority, AuthorityBaseRequest request, BlobStorageFolders logoFolder)
	{
		// Runs only when the logo id changed, so two null ids leave everything alone. Removing the
		// logo deletes the old blob and clears all three fields.
		if (request.Logo?.Id != authority.LogoStorageId)
		{
			// Deletes the old blob before the new one is copied. An old logo without a new one
			// still ends with an empty logo.
			if (authority.LogoStorageId != null)
				await blobStorage.DeleteIfExistsAsync(logoFolder, authority.LogoStorageId.Value);

			await fillLogoBaseAsync(authority, request, logoFolder);
		}
	}

	private async Task fillBaseAsync(Entities.Authority authority, AuthorityBaseRequest request, AuthorityBaseResponse response, User coordinator)
	{
		authority.FillSubscription(request);
		authority.ProcessNumber = request.ProcessNumber;
		authority.CertificateRenewalLink = request.CertificateRenewalLink;
		authority.OnlineEmissionLink = request.OnlineEmissionLink;
		authority.CloudEmissionLink = request.CloudEmissionLink;
		authority.SiteLink = request.SiteLink;
		authority.RevocationLink = request.RevocationLink;
        authority.RepositoryLink = request.RepositoryLink;
		authority.LegalRepresentant.Responsability = request.LegalRepresentant.Responsability;
		authority.LegalRepresentant.Identification = request.LegalRepresentant.Identification;
		authority.LegalRepresentant.IdentificationExpediter = request.LegalRepresentant.IdentificationExpediter;
		authority.LegalRepresentant.IdentificationFederativeUnit = request.LegalRepresentant.IdentificationFederativeUnit;
		authority.LegalRepresentant.FillPerson(request.LegalRepresentant);
		authority.LegalRepresentant.Identifier = request.LegalRepresentant.Identifier;
		authority.LegalRepresentant.Name = request.LegalRepresentant.Name;
		// Coordinator is merged with the user's existing roles so an update never strips them.
		// Union removes duplicates, so [Coordinator, X] stays [Coordinator, X].
		List<Api.Roles> roles = [Api.Roles.Coordinator];
		SubscriptionAccess? subAccess = await this.subscriptionAccessRepository.SelectBySubscriptionAndUserIdAsync(authority.Id, coordinator.Id);
		if (subAccess != null)
		{
			roles = roles.Union(subAccess.Roles).ToList();
		}
		var SubAccessFailure = await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(coordinator, authority, roles, false, request.Coordinator.Contact);
		// A user without clearance is reported through the response instead of thrown. The fields
		// above are already set on the entity by then.
		if (SubAccessFailure == Api.UpdateUserSubAccessFailure.UserWithoutClearance)
			response.CommonFailure = Api.AuthorityFailure.MissingCoordinator;
		else if (SubAccessFailure != null)
			throw new Exception($"Unexpected sub access update failure: {SubAccessFailure}");
	}
	public async Task<bool> HasDuplicatedCnpjAsync(string cnpj)
	{
		// The checks short-circuit. Once one source matches, the remaining queries are skipped.
		bool hasDuplicatedCnpj = await dbContext.Authorities.AnyAsync(l => cnpj.Equals(l.LegalRepresentant!.Identification));
#if ADMIN_AUTHORITIES // another version's sources: AdminAuthorities, TemporaryRegistrationAuthorities and Validations are no entities of this site
		hasDuplicatedCnpj = hasDuplicatedCnpj || await dbContext.AdminAuthorities.AnyAsync(l => l.LegalRepresentant!.Identification.Equals(cnpj));
		hasDuplicatedCnpj = hasDuplicatedCnpj || await dbContext.TemporaryRegistrationAuthorities.AnyAsync(l => l.LegalRepresentant!.Identification.Equals(cnpj));
		hasDuplicatedCnpj = hasDuplicatedCnpj || await dbContext.Validations.AnyAsync(l => l.BrCert!.CadastreIdentifier!.ValueAsString.Equals(cnpj));
#endif
		return hasDuplicatedCnpj;
	}
	public async Task<SubscriptionAccess> SelectCoordinatorAccessAsync(Entities.Authority authority)
	{
		var coordinatorFlag = Api.Roles.Coordinator.ToFlag();
		// Matches only user agents whose RoleFlags contain the Coordinator bit. Agent is included
		// so the cast to User in FillUpdateAsync has data to work with. When several rows match,
		// the first one is taken.
		var subAccess = await dbContext.SubscriptionAccess.Where(sa => sa.SubscriptionId == authority.Id && coordinatorFlag == (sa.RoleFlags & coordinatorFlag) && sa.Agent is User).Include(sa => sa.Agent).FirstOrDefaultAsync();
		return subAccess ?? throw new Exception($"Authority {authority.Id} without coordinator");
	}
	public async Task UpdateDeviceAuditingAsync(Entities.Authority authority, UpdateDeviceAuditingRequest request)
	{
		// Only enabling is blocked while audit is off. Disabling is always allowed.
		if (!auditOptions.Value.IsEnabled() && request.Enable)
			throw new ApiException(Api.ErrorCodes.DeviceAuditDisabled, "Audit is disabled");
		authority.DeviceAuditEnabled = request.Enable;
		authority.UpdateDate = timeProvider.Now;
		// Only registration authorities get an audit organization. A certification authority ends
		// up enabled with no organization id. The id is kept on disable, so re-enabling reuses it.
		if (request.Enable && authority.AuditOrganizationId == null)
		{
			var ra = authority as RegistrationAuthority;
			if (ra != null)
			{
				var org = await GetOrCreateAuditOrganizationAsync(ra);
				authority.AuditOrganizationId = org.Id;
			}
		}
		// The event is queued before SaveChangesAsync so it is stored in the same save as the flag
		// change.
		this.entitiesRepository.AddEvent(requestContext.Agent, request.Enable ? Api.EventTypes.AuditEnabled : Api.EventTypes.AuditDisabled, authority);
		await dbContext.SaveChangesAsync();
	}
	public async Task<OrganizationModel> GetOrCreateAuditOrganizationAsync(RegistrationAuthority registrationAuthority)
	{
		// Looks up by authority id first so repeated enables never create a second organization.
		// New names are cut to 200 characters: a 250-character name keeps its first 200.
		OrganizationModel? org = await auditService.SearchOrganizationByIdentifier(registrationAuthority.Id);
		org ??= await auditService.CreateOrganization(new OrganizationCreateRequest
		{
			Name = registrationAuthority.Name.Length > 200 ? registrationAuthority.Name[..200] : registrationAuthority.Name,
			Key = Util.GenerateRandomKey(3),
			Identifier = registrationAuthority.Id,
		});
		return org;
	}
	public async Task<(Stream, string?, string?)> GetLogoAsync(Guid id, Guid logoId, BlobStorageFolders logoFolder)
	{
		Stream stream;
		Entities.Authority authority;
		// The folder decides which repository loads the authority. Any other folder throws before
		// storage is opened.
		switch (logoFolder)
		{
			case BlobStorageFolders.RegistationAuthorityLogos:
				authority = await registrationAuthorityRepository.SelectSimpleByIdAsync(id);
				break;
			case BlobStorageFolders.CertificationAuthorityLogos:
				authority = await certificationAuthorityRepository.SelectSimpleByIdAsync(id);
				break;
			default:
				throw new NotImplementedException();
		}
		// The caller owns the returned stream and must dispose it.
		stream = await blobStorage.OpenReadAsync(logoFolder, logoId);
		return (stream, authority.LogoName, authority.LogoMimeType);
	}
}
