/*
 * Finds, creates, soft-deletes and updates biometric subjects, and checks subject identifiers
 * against the formats a subscription allows. Lookups go through BioSubjectsRepository and throw
 * ApiException when nothing comes back. Creating a subject adds it, stores its face and, when the
 * input carries them, passes the face map to FaceTecService and a document to
 * BioIdentificationDocumentsService. Only DeleteSubjectAsync calls SaveChangesAsync here; the
 * other writes stay on the shared AppDbContext and in the repositories.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BioSubjectsService
{
  private readonly IOptions<BioConfig> _bioConfig;
  /// <summary>
  /// Produces COMB GUIDs, which embed a timestamp so that ids sort by time; used for new subject
  /// ids.
  /// </summary>
  private readonly RT.Comb.ICombProvider _combProvider;
  private readonly ITimeProvider _timeProvider;
  private readonly AppDbContext _dbContext;
  private readonly BioSubjectsRepository _repository;
  private readonly FaceTecRepository _faceTecRepository;
  private readonly FaceTecService _faceTecService;
  private readonly RequestContext _requestContext;
  private readonly BioIdentificationDocumentsService _bioIdentificationDocumentsService;

  public BioSubjectsService(IOptions<BioConfig> bioConfig, RT.Comb.ICombProvider combProvider,
    ITimeProvider timeProvider, AppDbContext dbContext, BioSubjectsRepository bioSubjectsRepository,
    FaceTecRepository faceTecRepository, FaceTecService faceTecService, RequestContext requestContext,
    BioIdentificationDocumentsService bioIdentificationDocumentsService)
  {
    _bioConfig = bioConfig;
    _combProvider = combProvider;
    _timeProvider = timeProvider;
    _dbContext = dbContext;
    _repository = bioSubjectsRepository;
    _faceTecRepository = faceTecRepository;
    _faceTecService = faceTecService;
    _requestContext = requestContext;
    _bioIdentificationDocumentsService = bioIdentificationDocumentsService;
  }

  /// <summary>
  /// Throws BioSubjectNotFound when the repository returns null; includeDeleted is passed straight
  /// through to the repository.
  /// </summary>
  public async Task<BioSubject> GetRequiredBioSubjectAsync(Guid id, bool includeDeleted = false)
  {
    var subject = await _repository.GetByIdAsync(id, includeDeleted);

    if (subject == null)
    {
      throw new ApiException(ErrorCodesV2.BioSubjectNotFound,
        $"BioSubject not found: {id}");
    }

    return subject;
  }

  /// <summary>
  /// The Id wins when both are set, so an Identifier beside it is ignored, and the id path uses
  /// includeDeleted false. An empty Identifier counts as not filled, giving
  /// BioSubjectReferenceNotFilled.
  /// </summary>
  public async Task<BioSubject> GetRequiredBioSubjectAsync(BioSubjectReference reference)
  {
    BioSubject subject;

    if (reference.Id.HasValue)
    {
      subject = await GetRequiredBioSubjectAsync(reference.Id.Value);
    }
    else if (!string.IsNullOrEmpty(reference.Identifier))
    {
      subject = await GetRequiredBioSubjectByIdentifierAsync(reference.Identifier);
    }
    else
    {
      throw new ApiException(ErrorCodesV2.BioSubjectReferenceNotFilled,
        "The Id or the Identifier must be filled");
    }

    return subject;
  }

  public async Task<BioSubject> GetRequiredBioSubjectByIdentifierAsync(string identifier)
  {
    // The identifier is looked up within the current request's subscription, so this needs a
    // request that carries a subscription.
    var subId = _requestContext.RequestSubscription!.Value.NormalSubscriptionId;

    var subject = await _repository.GetByIdentifierAsync(subId, identifier);

    return subject
           ?? throw new ApiException(ErrorCodesV2.BioSubjectNotFound,
             $"No BioSubject was found with identifier '{identifier}'");
  }

  /// <summary>
  /// Soft delete: only DateDeleted is set and the row stays. Pass saveChanges false to batch this
  /// with other changes under a later SaveChangesAsync.
  /// </summary>
  public async Task DeleteSubjectAsync(BioSubject bioSubject, bool saveChanges = true)
  {
    bioSubject.DateDeleted = _timeProvider.Now;

    if (saveChanges)
    {
      await _dbContext.SaveChangesAsync();
    }
  }

  public async Task<(BioSubject Subject, BioSubjectFaceImage SubjectFace)>
    CreateBioSubjectAsync(BioEnrollmentSession enrollment, LoadedFaceReference faceData,
      LoadedIdentificationDocumentReference? documentData = null, int? faceSelfMatchLevel = null,
      DateTimeOffset? creationDate = null)
  {
    var subject = new BioSubject
    {
      Id = creationDate.HasValue ? _combProvider.Create(creationDate.Value.UtcDateTime) : _combProvider.Create(),
      Identifier = enrollment.SubjectIdentifier,
      IdentifierFormat = enrollment.SubjectIdentifierFormat,
      SubscriptionId = enrollment.SubscriptionId,
      DateCreated = creationDate ?? _timeProvider.Now
    };
    await _repository.AddAsync(subject);

    enrollment.EnrolledSubject = subject;

    var subjectFace = await _repository.StoreFaceAsync(faceData.Image, subject, enrollment, faceSelfMatchLevel);

    // CurrentFace and CurrentFaceId are not set now. They are registered as a post-save action on
    // the context, so they are assigned only after a save has run.
    _dbContext.AddPostSaveChangesAction(
      () =>
      {
        subject.CurrentFace = subjectFace;
        subject.CurrentFaceId = subjectFace.Id;
      });

    // A FaceTec subject is created only when the loaded face carries face map bytes; the image
    // content goes along with them.
    if (faceData.FaceTecFaceMapBytes != null)
    {
      await _faceTecService.CreateFaceTecSubjectAsync(subject, faceData.OriginFaceTecSession,
        faceData.FaceTecFaceMapBytes, faceData.Image.Content);
    }

    if (documentData != null)
    {
      // setAsCurrent makes this document the subject's current one.
      await _bioIdentificationDocumentsService.AddIdentificationDocumentAsync(enrollment, subject, documentData,
        setAsCurrent: true);
    }

    return (subject, subjectFace);
  }

  public async Task UpdateBioSubjectFaceAsync(BioSubject subject, BioSession enrollment, LoadedFaceReference faceData,
    int? faceSelfMatchLevel = null)
  {
    // Unlike creation, CurrentFace is assigned at once and nothing is saved here.
    var subjectFace = await _repository.StoreFaceAsync(faceData.Image, subject, enrollment, faceSelfMatchLevel);
    subject.CurrentFace = subjectFace;
  }

  private HashSet<BioSubjectIdentifierFormats> getAllowedIdentifierFormats(Subscription sub)
  {
    // A subscription's own list wins even when it is empty; only a null list falls back to the
    // configured default.
    return sub.AllowedBioSubjectIdentifierFormats ?? _bioConfig.Value.DefaultAllowedSubjectIdentifierFormats;
  }

  public BioSubjectIdentifierFormats? ValidateSubjectIdentifier(Subscription sub, string identifier)
  {
    var allowedFormats = getAllowedIdentifierFormats(sub);

    // if no formats were specified, ignore the identifier
    if (allowedFormats.Count == 0)
    {
      return null;
    }

    foreach (var format in allowedFormats)
    {
      if (isValidSubjectIdentifierFormat(identifier, format))
      {
        return format;
      }
    }

    throw new ApiException(ErrorCodesV2.BioSubjectIdentifierIllegalFormat,
      $"The subject identifier '{identifier}' does not match any of the allowed formats for the current subscription.");
  }

  /// <summary>
  /// Uses the same format list as ValidateSubjectIdentifier but with the punctuation-ignoring
  /// checks. It returns the normalized form from the first format that accepts the identifier. With
  /// no formats, the input comes back unchanged.
  /// </summary>
  public string? NormalizeSubjectIdentifier(Subscription sub, string identifier)
  {
    var allowedFormats = getAllowedIdentifierFormats(sub);

    // if no formats were specified, ignore the identifier
    if (allowedFormats.Count == 0)
    {
      return identifier;
    }

    foreach (var format in allowedFormats)
    {
      if (tryNormalizeSubjectIdentifier(identifier, format, out var normalized))
      {
        return normalized;
      }
    }

    throw new ApiException(ErrorCodesV2.BioSubjectIdentifierIllegalFormat,
      $"The subject identifier '{identifier}' does not match any of the allowed formats for the current subscription.");
  }

  private static bool isValidSubjectIdentifierFormat(string identifier,
    BioSubjectIdentifierFormats format)
  {
    switch (format)
    {
      case BioSubjectIdentifierFormats.Cpf: return Util.IsValidCpfExact(identifier);
      case BioSubjectIdentifierFormats.Cnpj: return Util.IsValidCnpjExact(identifier);
      case BioSubjectIdentifierFormats.Email: return Util.IsValidEmail(identifier);
      // An enum value without a case throws rather than silently passing or failing.
      default: throw new InvalidOperationException($"Unknown subject identifier format: {format}");
    }
  }

  private static bool tryNormalizeSubjectIdentifier(string identifier,
    BioSubjectIdentifierFormats format, out string normalized)
  {
    switch (format)
    {
      case BioSubjectIdentifierFormats.Cpf: return Util.IsValidCpfIgnoringPunctuation(identifier, out normalized);
      case BioSubjectIdentifierFormats.Cnpj: return Util.IsValidCnpjIgnoringCaseAndPunctuation(identifier, out normalized);
      case BioSubjectIdentifierFormats.Email: return (normalized = identifier.Trim()).Length > 0 && Util.IsValidEmail(normalized);
      default: throw new InvalidOperationException($"Unknown subject identifier format: {format}");
    }
  }

  public async Task<LoadedFaceReference> LoadSubjectFaceReferenceAsync(BioSubject subject)
  {
    FaceTecFaceMap? faceMap = null;

    // The subject is rejected before any loading; the later subjectFaceImage! relies on this
    // check.
    if (subject.CurrentFaceId == null)
    {
      throw new ApiException(ErrorCodesV2.BioProvidedSubjectHasNoConfirmedFace,
        "Provided subject does not have a face recorded");
    }

    await _repository.LoadCurrentFaceAsync(subject);
    await _faceTecRepository.LoadFaceTecSubjectAsync(subject);

    var subjectFaceImage = subject.CurrentFace;
    // The FaceTec face map is optional. It is loaded only when the subject has a FaceTec subject
    // with a current map; otherwise FaceMap and its bytes stay null.
    if (subject.FaceTecSubject != null)
    {
      if (subject.FaceTecSubject.CurrentFaceMapId != null)
      {
        await _faceTecRepository.LoadFaceMapAsync(subject.FaceTecSubject);
        faceMap = subject.FaceTecSubject.CurrentFaceMap;
      }
    }

    return new LoadedFaceReference
    {
      Image = await _repository.GetFaceImageAsync(subjectFaceImage!),
      SubjectFaceImage = subjectFaceImage,
      FaceMap = faceMap,
      FaceTecFaceMapBytes = faceMap != null ? (await _faceTecRepository.GetFaceMapBlobAsync(faceMap)).FaceMap : null
    };
  }
}
