/*
 * Manages certificate types for a certification authority: it looks them up by id or code, creates
 * and updates them, and enables or disables them. Create and update run the same steps in order.
 * First a code uniqueness check returns a failure response instead of throwing. Then the request
 * is validated and deduplicated, the format-specific service builds or updates the entity, common
 * fields are copied, and online issuance rules are checked. Last, the allowed holder type rows are
 * synced. Every change is staged on the shared AppDbContext and written by one SaveChangesAsync at
 * the end of each operation, so an exception thrown before that call means the method saves
 * nothing.
 */
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Classes;
using Microsoft.Extensions.Options;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;

namespace Melsano.AmpliaRegNg.Site.Business;

public class CertificateTypeService
{
    private readonly CertificateTypeRepository certificateTypeRepository;
    private readonly RequestContext requestContext;
    private readonly AppDbContext dbContext;
    private readonly CertificateFormatServiceProvider certificateFormatServiceProvider;
    private readonly EntitiesRepository entitiesRepository;
    private readonly IOptions<OrderConfig> orderConfig;
    /// <summary>
    /// Supplies the allowed key sizes that fillBase checks against.
    /// </summary>
    private readonly IOptions<CertificateTypeConfig> certificateTypeConfig;
    /// <summary>
    /// Supplies the global online issuance switch read by validateOnlineIssuance.
    /// </summary>
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly HolderTypeService holderTypeService;
    private readonly IFlavourService flavourService;
    private readonly ITimeProvider timeProvider;
    /// <summary>
    /// Generates the Id of each newly created certificate type, as RT.Comb COMB GUIDs.
    /// </summary>
    private readonly ICombProvider combProvider;
    /// <summary>
    /// Holds the list of enabled certificate formats that CreateAsync requires the requested format
    /// to be in.
    /// </summary>
    private readonly IOptions<CertificateFormatConfig> certificateFormatConfig;

    public CertificateTypeService(
        CertificateTypeRepository certificateTypeRepository,
        RequestContext requestContext,
        AppDbContext dbContext,
        CertificateFormatServiceProvider certificateFormatServiceProvider,
        EntitiesRepository entitiesRepository,
        IOptions<OrderConfig> orderConfig,
        IOptions<CertificateTypeConfig> certificateTypeConfig,
        IOptions<AppGeneralConfig> appGeneralConfig,
        HolderTypeService holderTypeService,
        IFlavourService flavourService,
        ITimeProvider timeProvider,
        ICombProvider combProvider,
        IOptions<CertificateFormatConfig> certificateFormatConfig)
    {
        this.certificateTypeRepository = certificateTypeRepository;
        this.requestContext = requestContext;
        this.dbContext = dbContext;
        this.certificateFormatServiceProvider = certificateFormatServiceProvider;
        this.entitiesRepository = entitiesRepository;
        this.orderConfig = orderConfig;
        this.certificateTypeConfig = certificateTypeConfig;
        this.appGeneralConfig = appGeneralConfig;
        this.holderTypeService = holderTypeService;
        this.flavourService = flavourService;
        this.timeProvider = timeProvider;
        this.combProvider = combProvider;
        this.certificateFormatConfig = certificateFormatConfig;
    }

    /// <summary>
    /// Lists only the types of the CA resolved from the current request; the repository applies the
    /// filtering in searchParams.
    /// </summary>
    public async Task<List<CertificateType>> ListFromRequestAsync(CertificateTypeListParameters searchParams)
    {
        CertificationAuthority ca = await requestContext.GetCertificationAuthorityFromRequestAsync();
        return await certificateTypeRepository.SelectByCAIdAsync(ca.Id, searchParams);
    }

    /// <summary>
    /// Loads the full entity. A missing id throws CertificateTypeNotFound, and a disabled type
    /// throws unless allowDisabled is set.
    /// </summary>
    public async Task<CertificateType> GetAsync(Guid id, bool allowDisabled = false)
    {
        CertificateType certificateType = await certificateTypeRepository.SelectFullByIdAsync(id);
        if (certificateType == null)
            throw new ApiException(ErrorCodes.CertificateTypeNotFound, $"Certificate type not found: {id}");

        return check(certificateType, allowDisabled);
    }

    public async Task<CertificateType> GetByCodeAsync(string code, Guid certificationAuthorityId, bool allowDisabled = false)
    {
        CertificateType certificateType = await certificateTypeRepository.SelectFullByCodeAsync(code, certificationAuthorityId);
        if (certificateType == null)
            throw new ApiException(ErrorCodes.CertificateTypeNotFound, $"No certificate type with code '{code}' exists on CA '{certificationAuthorityId}'");

        return check(certificateType, allowDisabled);
    }

    /// <summary>
    /// The Id takes precedence: when both Id and Code are given, the Code is ignored and the lookup
    /// uses the Id alone, so certificationAuthorityId is only used in the code branch.
    /// </summary>
    public Task<CertificateType> GetAsync(CertificateTypeReference typeReference, Guid certificationAuthorityId, bool allowDisabled = false)
    {
        if (!typeReference.Id.HasValue)
        {
            if (string.IsNullOrEmpty(typeReference.Code))
                throw new ApiException(ErrorCodes.CertificateTypeIdentificationNeeded, "Either the certificate type Id or Code must be given");

            return GetByCodeAsync(typeReference.Code, certificationAuthorityId, allowDisabled);
        }

        return GetAsync(typeReference.Id.Value, allowDisabled);
    }

    public async Task<CertificateTypeCreateResponse> CreateAsync(CertificationAuthority certificationAuthority, CertificateTypeCreateRequest request, User user)
    {
        // The format must be enabled in configuration; this is checked before any database access.
        if (!certificateFormatConfig.Value.CertificateFormats.Contains(request.Format))
            throw new ApiException(ErrorCodes.CertificateTypeFormatNotEnabled, $"Certificate format {request.Format} is not enabled");

        if (!string.IsNullOrEmpty(request.Code))
        {
            CertificateType existingType = await certificateTypeRepository.SelectSimpleByCodeAsync(request.Code, certificationAuthority.Id);
            // Only an enabled type with the same code blocks creation, and it yields a failure
            // response carrying the conflicting name rather than an exception. A disabled match or
            // no match (null) lets creation go on.
            if (existingType?.IsDisabled == false)
            {
                return new CertificateTypeCreateResponse
                {
                    Failure = CertificateTypeBaseFailures.CodeUniqueConstraintViolation,
                    ConflictingCertificateTypeName = existingType.Name
                };
            }
        }

        // Runs before the format service builds the entity; it may replace
        // request.AllowedHolderTypes with a deduplicated list that the holder type loop below then
        // uses.
        removeDuplicatesAndInvalidAndValidateBase(request);

        CertificateType certificateType = certificateFormatServiceProvider
            .GetService(request.Format)
            .CreateCertificateType(request);

        // The Id is assigned before the holder type rows and the event reference this entity.
        certificateType.Id = combProvider.Create();

        fillBase(certificateType, request);
        // Passing false as the previous state means the global online issuance switch is always
        // checked on creation.
        validateOnlineIssuance(certificateType, false);
        certificateType.CertificationAuthority = certificationAuthority;
        certificateType.CertificationAuthorityId = certificationAuthority.Id;
        certificateType.CreationDate = timeProvider.Now;

        if (request.AllowedHolderTypes != null)
        {
            // Position is the index of the id's first occurrence in the request list; for example,
            // [A, B] gives A position 0 and B position 1.
            foreach (var holderTypeId in request.AllowedHolderTypes)
            {
                var holderType = await holderTypeService.GetAsync(holderTypeId);
                var newAllowedHolderType = new AllowedHolderType
                {
                    Id = Guid.NewGuid(),
                    HolderType = holderType,
                    CertificateType = certificateType,
                    Position = request.AllowedHolderTypes.IndexOf(holderTypeId)
                };
                dbContext.AllowedHolderTypes.Add(newAllowedHolderType);
            }
        }

        // The event and the new entity are only staged here; both are persisted together by the
        // SaveChangesAsync below.
        entitiesRepository.AddEvent(user, EventTypes.CertificateTypeCreated, certificateType, null, null, false);
        dbContext.CertificateTypes.Add(certificateType);
        await dbContext.SaveChangesAsync();

        return new CertificateTypeCreateResponse { Id = certificateType.Id };
    }

    public async Task<CertificateTypeBaseResponse> UpdateAsync(CertificateType certificateType, CertificateTypeBaseRequest request, User user)
    {
        if (!string.IsNullOrEmpty(request.Code))
        {
            CertificateType existingType = await certificateTypeRepository.SelectSimpleByCodeAsync(request.Code, certificateType.CertificationAuthorityId);
            // A match with the type's own Id is ignored, so an update that keeps its current code
            // passes.
            if (existingType?.IsDisabled == false && existingType?.Id != certificateType.Id)
            {
                return new CertificateTypeCreateResponse
                {
                    Failure = CertificateTypeBaseFailures.CodeUniqueConstraintViolation,
                    ConflictingCertificateTypeName = existingType.Name
                };
            }
        }

        removeDuplicatesAndInvalidAndValidateBase(request);

        // Captured before the format service and fillBase overwrite AllowOnlineIssuance, so
        // validateOnlineIssuance can tell whether online issuance is being newly turned on.
        bool wasAllowingOnlineIssuance = certificateType.AllowOnlineIssuance;
        // The service is chosen by the stored Format, not by anything in the request, so an update
        // keeps the type's format.
        certificateFormatServiceProvider
            .GetService(certificateType.Format)
            .UpdateCertificateType(certificateType, request);

        fillBase(certificateType, request);
        validateOnlineIssuance(certificateType, wasAllowingOnlineIssuance);

        // Requires AllowedHolderTypes to be loaded with each row's HolderType, because ht.Id is
        // read from it below.
        List<HolderType> holderTypes = certificateType.AllowedHolderTypes.Select(aht => aht.HolderType).ToList();
        List<HolderType> holderTypesToRemove = new List<HolderType>();
        List<Guid> holderTypesToAdd = new List<Guid>();
        // A null list leaves the holder types unchanged, while a non-null empty list removes them
        // all. For example, current {A, B} with request [B, C] removes A and adds C.
        if (request.AllowedHolderTypes != null)
        {
            holderTypesToRemove = holderTypes.Where(ht => !request.AllowedHolderTypes.Contains(ht.Id)).ToList();
            holderTypesToAdd = request.AllowedHolderTypes.Where(aht => !holderTypes.Select(ht => ht.Id).Contains(aht)).ToList();
        }

        foreach (var holderType in holderTypesToRemove)
        {
            // Only the first row found for each holder type to remove is deleted.
            var allowedHolderTypeToRemove = certificateType.AllowedHolderTypes.Where(aht => aht.HolderTypeId == holderType.Id).FirstOrDefault();
            if (allowedHolderTypeToRemove != null)
            {
                dbContext.AllowedHolderTypes.Remove(allowedHolderTypeToRemove);
            }
        }

        foreach (var holderTypeId in holderTypesToAdd)
        {
            var holderType = await holderTypeService.GetAsync(holderTypeId);
            var newAllowedHolderType = new AllowedHolderType
            {
                Id = Guid.NewGuid(),
                HolderType = holderType,
                CertificateType = certificateType,
                Position = request.AllowedHolderTypes.IndexOf(holderTypeId)
            };
            dbContext.AllowedHolderTypes.Add(newAllowedHolderType);
        }

        // Renumbers the rows in the entity's collection to their holder type's last index in the
        // request. For example, request [C, A] gives A position 1; an id absent from the list
        // yields -1.
        if (request.AllowedHolderTypes?.Any() == true)
        {
            foreach (var allowedHolderType in certificateType.AllowedHolderTypes)
            {
                allowedHolderType.Position = request.AllowedHolderTypes.LastIndexOf(allowedHolderType.HolderTypeId);
            }
        }

        entitiesRepository.AddEvent(user, EventTypes.CertificateTypeUpdated, certificateType, null, null, false);
        await dbContext.SaveChangesAsync();

        // An empty response, with no Failure set, signals success.
        return new CertificateTypeBaseResponse();
    }

    private void removeDuplicatesAndInvalidAndValidateBase(CertificateTypeBaseRequest request)
    {
        // A zero-length period is rejected before the count check. ValidityOptions must be
        // non-null, or Any throws.
        if (request.ValidityOptions.Any(vo => vo.Years == 0 && vo.Months == 0 && vo.Days == 0))
            throw new ApiException(ErrorCodes.CertificateTypeInvalidValidity, "Invalid validity option");

        if (request.ValidityOptions.Count < 1)
            throw new ApiException(ErrorCodes.CertificateTypeValidityOptionRequired, $"Cannot create a certificate type without validity options");

        // Holder types are only required, and only deduplicated, when the documents step is
        // enabled. The request is changed in place, and Distinct keeps first-occurrence order.
        if (request.DocumentsStepEnabled)
        {
            request.AllowedHolderTypes = request.AllowedHolderTypes?.Distinct().ToList();
            if (request.AllowedHolderTypes == null || request.AllowedHolderTypes.Count < 1)
                throw new ApiException(ErrorCodes.CertificateTypeAllowedHolderTypeRequired, "Cannot create a certificate type without allowed holder types");
        }
    }

    private void validateOnlineIssuance(CertificateType certificateType, bool wasAllowingOnlineIssuance)
    {
        if (!certificateType.AllowOnlineIssuance)
            return; // Nothing special to validate

        // The global switch is only enforced when online issuance is being turned on. A type that
        // already allowed it still passes after the switch is turned off.
        if (!wasAllowingOnlineIssuance && !appGeneralConfig.Value.OnlineIssuanceEnabled)
            throw new ApiException(ErrorCodes.OnlineIssuanceNotEnabled, $"Online issuance is not enabled");

        // The smart card, ICP-Brasil and A3 requirements apply every time online issuance is on,
        // whether it is new or not.
        if (certificateType.KeyMediaType != KeyMediaTypes.SmartCard)
            throw new ApiException(ErrorCodes.CertificateTypeAllowOnlineIssuanceLocked, $"Online issuance requires key media type {KeyMediaTypes.SmartCard} (got {certificateType.KeyMediaType})");

        if (certificateType is not BrazilCertificateType brazilType)
            throw new ApiException(ErrorCodes.CertificateTypeAllowOnlineIssuanceLocked, $"Online issuance is only supported on ICP-Brasil certificate types (got {certificateType.Format})");

        if (brazilType.BrazilType != PkiBrazilCertificateTypes.A3)
            throw new ApiException(ErrorCodes.CertificateTypeAllowOnlineIssuanceLocked, $"Online issuance requires brazil type {PkiBrazilCertificateTypes.A3} (got {brazilType.BrazilType})");
    }

    private void fillBase(CertificateType certificateType, CertificateTypeBaseRequest request)
    {
        // Checked before any field is set, so a rejected key size leaves the common fields
        // unchanged. On update, though, the format service has already changed the entity by this
        // point.
        if (!certificateTypeConfig.Value.KeySizesList.Contains(request.KeySize))
            throw new ApiException(ErrorCodes.CertificateTypeInvalidKeySize, $"Key size {request.KeySize} not supported");

        // Also runs on creation, so a new type gets an UpdateDate alongside its CreationDate.
        certificateType.UpdateDate = timeProvider.Now;
        certificateType.Name = request.Name;
        certificateType.KeyMediaType = request.KeyMediaType;
        certificateType.CanIssueByAgentBeforeApproval = request.CanIssueByAgentBeforeApproval;
        certificateType.ValidationsStepEnabled = request.ValidationsStepEnabled;
        certificateType.BiometricsStepEnabled = request.BiometricsStepEnabled;
        certificateType.DocumentsStepEnabled = request.DocumentsStepEnabled;
        certificateType.NonExportableKey = request.NonExportableKey;
        // Replaces the policies with new Policy objects built from the request. request.Policies
        // must be non-null.
        certificateType.Policies = request.Policies.ConvertAll(p => new Policy() { Oid = p.Oid, StatementUrl = p.StatementUrl, UserNotices = p.UserNotices });
        // Duplicate periods are removed using Period's own equality after conversion.
        certificateType.ValidityOptions = request.ValidityOptions.ConvertAll(vo => new Period(vo.Years, vo.Months, vo.Days)).Distinct().ToList();
        certificateType.Code = request.Code;
        certificateType.KeySize = request.KeySize;
        certificateType.IssueByCsr = request.IssueByCsr;
        certificateType.DigestAlgorithm = request.DigestAlgorithm;
        certificateType.AllowVideoConference = request.AllowVideoConference;
        certificateType.AllowVideoIdentification = request.AllowVideoIdentification;
        certificateType.AllowOnlineIssuance = request.AllowOnlineIssuance;
    }

    public async Task<CertificateTypeBaseResponse> CreateActionAsync(CertificateType certificateType, CertificateTypeActionRequest request, User user)
    {
        // Codes are only checked when enabling, because disabled types never block a code.
        // Re-enabling a type could clash with an enabled type that took the same code in the
        // meantime.
        if (request.Type == CertificateTypeActionTypes.EnableCertificateType && !string.IsNullOrEmpty(certificateType.Code))
        {
            CertificateType existingType = await certificateTypeRepository.SelectSimpleByCodeAsync(certificateType.Code, certificateType.CertificationAuthorityId);
            if (existingType?.IsDisabled == false && existingType?.Id != certificateType.Id)
            {
                return new CertificateTypeCreateResponse
                {
                    Failure = CertificateTypeBaseFailures.CodeUniqueConstraintViolation,
                    ConflictingCertificateTypeName = existingType.Name
                };
            }
        }

        switch (request.Type)
        {
            case CertificateTypeActionTypes.EnableCertificateType:
                certificateType.IsDisabled = false;
                entitiesRepository.AddEvent(user, EventTypes.CertificateTypeEnabled, certificateType, request.Description, null, false);
                break;
            case CertificateTypeActionTypes.DisableCertificateType:
                entitiesRepository.AddEvent(user, EventTypes.CertificateTypeDisabled, certificateType, request.Description, null, false);
                certificateType.IsDisabled = true;
                break;
            default:
                // An unknown action type throws NotImplementedException rather than ApiException.
                throw new NotImplementedException($"Invalid certificate type action {request.Type}");

        }
        // Both actions update UpdateDate before the single save.
        certificateType.UpdateDate = timeProvider.Now;
        await dbContext.SaveChangesAsync();
        return new CertificateTypeBaseResponse();
    }

    private CertificateType check(CertificateType certificateType, bool allowDisabled)
    {
        // Comparing with true also works if IsDisabled is a nullable bool, in which case null
        // counts as enabled.
        if (!allowDisabled && certificateType.IsDisabled == true)
            throw new ApiException(ErrorCodes.CertificateTypeDisabled, $"The certificate type '{certificateType.Name}' ({certificateType.Id}) is disabled");

        return certificateType;
    }

    public bool ValidateDnsName(string dnsName)
    {
        // A null or empty name counts as valid; any other value is checked by
        // Validations.IsValidDnsName.
        return string.IsNullOrEmpty(dnsName) || Validations.IsValidDnsName(dnsName);
    }
}
