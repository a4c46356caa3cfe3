/*
 * Manages holder types for a certification authority: lookups by id, by code, or by a reference
 * carrying either, plus creation, editing and activation toggles. Lookups throw ApiException with
 * HolderTypeNotFound when the repository returns null. Each write method runs a shared
 * code-conflict check: finding another enabled holder type with the same code in the same
 * authority returns a response with HolderTypeConflict and that type's name instead of throwing.
 * Changes and their audit event are staged on EntitiesRepository and committed by one
 * SaveChangesAsync at the end of each write.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.HolderType;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using RT.Comb;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public class HolderTypeService
    {
        private readonly HolderTypeRepository holderTypeRepository;
        private readonly EntitiesRepository entitiesRepository;
        private readonly ICombProvider combProvider;
        private readonly Abstractions.ITimeProvider timeProvider;
        private readonly HolderFileTypeService holderFileTypeService;

        public HolderTypeService(HolderTypeRepository holderTypeRepository, EntitiesRepository entitiesRepository, ICombProvider combProvider, Abstractions.ITimeProvider timeProvider, HolderFileTypeService holderFileTypeService)
        {
            this.holderTypeRepository = holderTypeRepository;
            this.entitiesRepository = entitiesRepository;
            this.combProvider = combProvider;
            this.timeProvider = timeProvider;
            this.holderFileTypeService = holderFileTypeService;
        }


        /// <summary>
        /// Uses the repository's full select, while GetAsync(Guid) uses the simple one; both fail
        /// the same way when nothing matches.
        /// </summary>
        public async Task<HolderType> GetFullAsync(Guid id)
        {
            return await this.holderTypeRepository.SelectFullByIdAsync(id)
                             ?? throw new ApiException(ErrorCodes.HolderTypeNotFound, $"Holder type not found: {id}");
        }

        public async Task<HolderType> GetFullByCodeAsync(string code)
        {
            return await this.holderTypeRepository.SelectFullByCodeAsync(code)
                             ?? throw new ApiException(ErrorCodes.HolderTypeNotFound, "Holder type not found: " + code);
        }

        public async Task<HolderType> GetAsync(Guid id)
        {
            return await this.holderTypeRepository.SelectSimpleByIdAsync(id)
                             ?? throw new ApiException(ErrorCodes.HolderTypeNotFound, $"Holder type not found: {id}");
        }

        /// <summary>
        /// The conflict check applies only to Activate and only when the holder type already has a
        /// non-empty code; it compares against the type's stored code, not anything in the request.
        /// </summary>
        public async Task<HolderTypeBaseResponse> CreateActionAsync(HolderType holderType, HolderTypeActionRequest request, User user)
        {
            if (request.Type == HolderTypeActionTypes.Activate && !String.IsNullOrEmpty(holderType.Code))
            {
                var holderTypeByCode = await this.holderTypeRepository.SelectSimpleByCodeAsync(holderType.Code, holderType.CertificationAuthorityId);
                // A null lookup makes both comparisons fail, so no match means no conflict; the Id
                // test keeps a type from conflicting with itself.
                if (holderTypeByCode?.IsDisabled == false && holderTypeByCode?.Id != holderType.Id)
                {
                    return new HolderTypeBaseResponse()
                    {
                        Failure = HolderTypeBaseFailures.HolderTypeConflict,
                        ConflictingHolderTypeName = holderTypeByCode.Name
                    };
                }
            }

            switch (request.Type)
            {
                case HolderTypeActionTypes.Activate:
                    // State and event change only on a real transition, so activating an already
                    // active type records no event, though SaveChangesAsync still runs.
                    if (holderType.IsDisabled)
                    {
                        holderType.IsDisabled = false;
                        this.entitiesRepository.AddEvent(user, EventTypes.ActivateHolderType, holderType, request.Description);
                    }
                    break;
                case HolderTypeActionTypes.Deactivate:
                    if (!holderType.IsDisabled)
                    {
                        holderType.IsDisabled = true;
                        this.entitiesRepository.AddEvent(user, EventTypes.DeactivateHolderType, holderType, request.Description);
                    }
                    break;
                default:
                    // Unknown action types throw before anything is saved.
                    throw new NotImplementedException($"Invalid certificate type action {request.Type}");
            }
            await this.entitiesRepository.SaveChangesAsync();
            return new HolderTypeBaseResponse();
        }

        /// <summary>
        /// validateBase throws before the code lookup, so invalid file types are reported even when
        /// the code would also conflict.
        /// </summary>
        public async Task<HolderTypeCreateResponse> CreateAsync(CertificationAuthority certificationAuthority, HolderTypeCreateRequest request, User user)
        {
            this.validateBase(request);
            if (!String.IsNullOrEmpty(request.Code))
            {
                var holderTypeByCode = await this.holderTypeRepository.SelectSimpleByCodeAsync(request.Code, certificationAuthority.Id);
                // No Id comparison is needed because the new type has no row yet; a disabled type
                // with the same code does not block creation.
                if (holderTypeByCode?.IsDisabled == false)
                {
                    return new HolderTypeCreateResponse()
                    {
                        Failure = HolderTypeBaseFailures.HolderTypeConflict,
                        ConflictingHolderTypeName = holderTypeByCode.Name
                    };
                }
            }
            // CreationDate and the UpdateDate set in fillBase come from separate reads of
            // timeProvider.Now.
            var holderType = new HolderType()
            {
                Id = this.combProvider.Create(),
                CertificationAuthority = certificationAuthority,
                CreationDate = this.timeProvider.Now
            };
            this.fillBase(holderType, request);
            // The entity and its creation event are staged together and persisted by the single
            // save below.
            this.entitiesRepository.AddEntity(holderType);
            this.entitiesRepository.AddEvent(user, EventTypes.CreateHolderType, holderType);
            await this.entitiesRepository.SaveChangesAsync();
            return new HolderTypeCreateResponse() { Id = holderType.Id };
        }

        /// <summary>
        /// The conflict check uses the incoming request code, so renaming to a code held by another
        /// enabled type is rejected, while keeping the current code matches itself and passes.
        /// </summary>
        public async Task<HolderTypeBaseResponse> UpdateAsync(HolderType holderType, HolderTypeBaseRequest request, User user)
        {
            this.validateBase(request);
            if (!String.IsNullOrEmpty(request.Code))
            {
                var holderTypeByCode = await this.holderTypeRepository.SelectSimpleByCodeAsync(request.Code, holderType.CertificationAuthorityId);
                if (holderTypeByCode?.IsDisabled == false && holderTypeByCode?.Id != holderType.Id)
                {
                    return new HolderTypeCreateResponse()
                    {
                        Failure = HolderTypeBaseFailures.HolderTypeConflict,
                        ConflictingHolderTypeName = holderTypeByCode.Name
                    };
                }
            }
            this.fillBase(holderType, request);
            this.entitiesRepository.AddEvent(user, EventTypes.UpdateHolderType, holderType);
            await this.entitiesRepository.SaveChangesAsync();
            return new HolderTypeBaseResponse();
        }

        /// <summary>
        /// Both file-type lists are checked through holderFileTypeService before any field is
        /// assigned. Every field is then overwritten from the request, including Code, which may be
        /// empty.
        /// </summary>
        private void fillBase(HolderType holderType, HolderTypeBaseRequest request)
        {
            this.holderFileTypeService.CheckHolderFileTypesValid(request.RequiredDocumentsTypes);
            this.holderFileTypeService.CheckHolderFileTypesValid(request.OptionalDocumentsTypes);
            holderType.ConfirmationRequired = request.ConfirmationRequired;
            holderType.Name = request.Name;
            holderType.Code = request.Code;
            holderType.RequiredDocumentTypes = request.RequiredDocumentsTypes;
            holderType.OptionalDocumentTypes = request.OptionalDocumentsTypes;
            holderType.UpdateDate = this.timeProvider.Now;
        }

        /// <summary>
        /// A type is rejected if it appears in Constants.OrderFileTypes in either list. For
        /// example, an empty required list with one order file type in the optional list still
        /// throws InvalidHolderFileType.
        /// </summary>
        private void validateBase(HolderTypeBaseRequest request)
        {
            if (request.RequiredDocumentsTypes.Any(t => Constants.OrderFileTypes.Contains(t)) ||
                request.OptionalDocumentsTypes.Any(t => Constants.OrderFileTypes.Contains(t)))
            {
                throw new ApiException(ErrorCodes.InvalidHolderFileType, "Invalid holder file type");
            }
        }


        /// <summary>
        /// Scoped to one certification authority, unlike GetFullByCodeAsync, which takes only a
        /// code.
        /// </summary>
        public async Task<HolderType> GetByCodeAsync(string code, Guid certificationAuthorityId)
        {
            return await this.holderTypeRepository.SelectSimpleByCodeAsync(code, certificationAuthorityId)
                ?? throw new ApiException(ErrorCodes.HolderTypeNotFound, $"No holder type with code '{code}' exists on CA '{certificationAuthorityId}'");
        }

        /// <summary>
        /// When an Id is present it wins and Code is ignored; that path calls GetAsync(Guid), which
        /// does not use certificationAuthorityId. The task is returned without awaiting, so the
        /// missing-reference exception is thrown synchronously to the caller.
        /// </summary>
        public Task<HolderType> GetAsync(HolderTypeReference reference, Guid certificationAuthorityId)
        {
            if (!reference.Id.HasValue)
            {
                if (String.IsNullOrEmpty(reference.Code))
                    throw new ApiException(ErrorCodes.HolderTypeReferenceInvalid, "Either the holder type Id or Code must be given");
                return this.GetByCodeAsync(reference.Code, certificationAuthorityId);
            }
            return this.GetAsync(reference.Id.Value);
        }
    }
}
