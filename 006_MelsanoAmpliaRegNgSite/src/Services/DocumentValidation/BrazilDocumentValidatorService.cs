/*
 * Decides which identity-document checks a Brazilian order needs and queues them on the entity
 * context. DefineValidationsAsync first resolves a biometric reference, either Norletra bio data
 * or the holder photo. It then walks a fixed cascade over the order's identification files:
 * digital CNH, then CNH QR code, then CNH front, then three documentoscopia tiers gated by
 * Acertpix configuration. The first stage that yields any validation wins. Types the order already
 * has are dropped, a Serpro fallback may add a basic or facial check, and separate entry points
 * build a pre-validation QR check for a digital CNH or an expert-review copy of an existing
 * documentoscopia check.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.SerproClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using DocumentValidation = Melsano.AmpliaRegNg.Site.Entities.DocumentValidation;

public class BrazilDocumentValidatorService {
  /// <summary>
  /// Subtypes whose front, visual or digital image can serve as the photo document in
  /// getDocumentWithPhoto. Only membership is tested there, so the order of this list does not rank
  /// candidates.
  /// </summary>
  private static readonly List<HolderFileSubtypes> WithPhotoPreference =
    [
      HolderFileSubtypes.CNH,
      HolderFileSubtypes.RG_Frente,
      HolderFileSubtypes.RG_Antigo,
      HolderFileSubtypes.RG_Novo,
      HolderFileSubtypes.RNE_Frente,
      HolderFileSubtypes.RNE_Verso,
      HolderFileSubtypes.CRNM_Frente,
      HolderFileSubtypes.CRNM_Verso,
      HolderFileSubtypes.CIE_Frente,
      HolderFileSubtypes.CIE_Verso,
      HolderFileSubtypes.CPF_Frente,
      HolderFileSubtypes.RNM_Frente
    ];

  /// <summary>
  /// Subtypes for the Score tier. For the Lite tier, membership here also decides whether a check
  /// can skip manual approval, and the foreach in processDocumentoscopia tries the subtypes in this
  /// order (RG_Frente before CNH).
  /// </summary>
  private static readonly List<HolderFileSubtypes> DocumentoscopiaScorePreference =
    [
      HolderFileSubtypes.RG_Frente,
      HolderFileSubtypes.CNH,
      HolderFileSubtypes.RG_Antigo,
      HolderFileSubtypes.CPF_Frente,
      HolderFileSubtypes.RNM_Frente
    ];

  /// <summary>
  /// Subtypes for the Pro tier. Every Pro check is created needing manual approval, and Lite checks
  /// on these subtypes also need it.
  /// </summary>
  private static readonly List<HolderFileSubtypes> DocumentoscopiaProPreference =
    [
      HolderFileSubtypes.RG_Novo,
      HolderFileSubtypes.RNE_Frente,
      HolderFileSubtypes.RNE_Verso,
      HolderFileSubtypes.CRNM_Frente,
      HolderFileSubtypes.CRNM_Verso,
      HolderFileSubtypes.CIE_Frente,
      HolderFileSubtypes.CIE_Verso
    ];

  private HolderRepository holderRepository;

  private EntitiesRepository entitiesRepository;

  private RequestContext requestContext;

  private IOptions<AcertpixConfig> acertpixConfig;

  private IOptions<OrderConfig> orderConfig;

  private IOptions<SerproOptions> serproOptions;

  public BrazilDocumentValidatorService(HolderRepository holderRepository, EntitiesRepository entitiesRepository, RequestContext requestContext, IOptions<AcertpixConfig> acertpixConfig, IOptions<OrderConfig> orderConfig, IOptions<SerproOptions> serproOptions) {
    this.holderRepository = holderRepository;
    this.entitiesRepository = entitiesRepository;
    this.requestContext = requestContext;
    this.acertpixConfig = acertpixConfig;
    this.orderConfig = orderConfig;
    this.serproOptions = serproOptions;
  }

  /// <summary>
  /// The three flags are read before anything is added, so they reflect only validations the order
  /// already carries. They are used to drop freshly computed duplicates of those types.
  /// </summary>
  public async Task DefineValidationsAsync(BrazilOrder order) {
    bool hasDataValidBasic = order.DocumentValidations.Any((DocumentValidation v) => v.Type == DocumentValidationTypes.DataValidBasic);
    bool hasDataValidFacial = order.DocumentValidations.Any((DocumentValidation v) => v.Type == DocumentValidationTypes.DataValidFacial);
    bool hasPreValidationDataValidQRCode = order.DocumentValidations.Any((DocumentValidation v) => v.Type == DocumentValidationTypes.DataValidQRCode && v.FromPreValidation);
    // Any response type other than DataValidCPFBasicData is cleared, so it will be recomputed by
    // the new checks.
    if (order.DataValidResponseType != DataValidResponseTypes.DataValidCPFBasicData)
      order.DataValidResponseType = null;

    (BiometricSource source, Guid? referenceId) = await getBiometricAsync(order);
    List<HolderFile> documents = await holderRepository.SelectDocumentsByOrderNumberAsync(order.Number);
    // This holds at most one cascade stage's output, for example a facial plus a documentoscopia
    // check from processCnh. It is an empty list when the order has no typed identification files.
    List<DocumentValidation> validations = determineValidationsForDocuments(order, documents, source, referenceId);
    if (hasDataValidBasic)
      validations.RemoveAll((DocumentValidation v) => v.Type == DocumentValidationTypes.DataValidBasic);
    if (hasDataValidFacial)
      validations.RemoveAll((DocumentValidation v) => v.Type == DocumentValidationTypes.DataValidFacial);
    if (hasPreValidationDataValidQRCode)
      validations.RemoveAll((DocumentValidation v) => v.Type == DocumentValidationTypes.DataValidQRCode);

    // After the removals, this flag is true if a facial check exists either on the order or among
    // the new ones. In the branch below, the new list holds no facial check, so it reduces to the
    // original value.
    hasDataValidFacial = hasDataValidFacial || validations.Any((DocumentValidation v) => v.Type == DocumentValidationTypes.DataValidFacial);

    // Serpro fallback. It applies only when no QR code check came from pre-validation and the
    // cascade produced neither a facial nor a QR code check. A holder with no CNH, neither
    // declared nor uploaded, gets a basic data check; otherwise the holder gets a facial check.
    // Either is skipped if the order already has that type.
    if (orderConfig.Value.FaceValidationProvider == FaceValidationProviders.Serpro && !hasPreValidationDataValidQRCode) {
      if (!validations.Any((DocumentValidation v) => v.Type is DocumentValidationTypes.DataValidFacial or DocumentValidationTypes.DataValidQRCode)) {
        bool hasCNH = documents.Any((HolderFile d) => d.Subtype.HasValue && d.Subtype == HolderFileSubtypes.CNH);
        if (order.HolderHasCnh is not true && !hasCNH) {
          if (!hasDataValidBasic)
            validations.Add(DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order, null, null, null, null, null, DocumentValidationTypes.DataValidBasic));
        }
        else if (!hasDataValidFacial)
          validations.Add(DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order, null, null, null, source, referenceId, DocumentValidationTypes.DataValidFacial));
      }
    }

    IEnumerable<DocumentValidation> newValidations = validations.Where((DocumentValidation v) => !v.RequiresManualApproval);
    // AddRange on the EF context only starts tracking the new rows. No save happens in this
    // method.
    entitiesRepository.Context.AddRange(validations);
  }

  /// <summary>
  /// All four conditions must hold: the pre-validation feature flag, the order type's validation
  /// step, Serpro as face provider, and configured Serpro options. Order.Type is assumed non-null
  /// here.
  /// </summary>
  public bool CanValidatePreValidationDigitalCnh(BrazilOrder order) {
    return orderConfig.Value.PreValidationDigitalCnhDataValidEnabled && order.Type!.ValidationsStepEnabled &&
           orderConfig.Value.FaceValidationProvider == FaceValidationProviders.Serpro && serproOptions.Value.IsConfigured();
  }

  /// <summary>
  /// The returned check is not added to the context, so tracking it is left to the caller. Marking
  /// it FromPreValidation lets a later DefineValidationsAsync drop any QR code check the cascade
  /// would create and skip the Serpro fallback.
  /// </summary>
  public async Task<DocumentValidation?> CreatePreValidationDigitalCnhValidationAsync(BrazilOrder order, HolderFile digitalCnh) {
    (BiometricSource source, Guid? referenceId) = await getBiometricAsync(order);
    // With neither Norletra biometric data nor a photo there is nothing to compare, so no check is
    // created.
    if (referenceId == null)
      return null;

    var validation = DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order, null, null, digitalCnh.Id, source, referenceId, DocumentValidationTypes.DataValidQRCode);
    validation.FromPreValidation = true;
    validation.DocumentQRCode = digitalCnh;

    return validation;
  }

  /// <summary>
  /// The source is set to HolderFile even when no photo is found. Callers must test referenceId,
  /// not source, to know whether a biometric exists.
  /// </summary>
  private async Task<(BiometricSource Source, Guid? ReferenceId)> getBiometricAsync(BrazilOrder order) {
    BiometricSource source;
    Guid? referenceId;
    // Norletra biometric data takes precedence over an uploaded photo; referenceId stays null when
    // neither exists.
    if (order.NorletraPSBioDataBlobId != null) {
      source = BiometricSource.NorletraBioData;
      referenceId = order.NorletraPSBioDataBlobId.Value;
    }
    else {
      HolderFile? photo = await holderRepository.SelectPhotoByOrderNumberAsync(order.Number);
      source = BiometricSource.HolderFile;
      referenceId = photo?.Id;
    }

    return (source, referenceId);
  }

  /// <summary>
  /// Only files of type Identificacao with a subtype are considered. This keeps the later
  /// Subtype!.Value reads from failing on null subtypes. Each stage returns early when it produced
  /// something. For example, a CNH front with no digital or QR part skips the first two stages and
  /// ends in processCnh.
  /// </summary>
  private List<DocumentValidation> determineValidationsForDocuments(BrazilOrder order, List<HolderFile> documents, BiometricSource biometricSource, Guid? biometricReferenceId) {
    List<DocumentValidation> documentValidations = new List<DocumentValidation>();
    List<HolderFile> identificationDocs = documents.Where((HolderFile d) => d.Type == HolderFileTypes.Identificacao.ToString() && d.Subtype.HasValue).ToList();
    if (identificationDocs.Count == 0)
      return documentValidations;

    // A digital CNH yields nothing unless Serpro is the face provider. In that case the cascade
    // falls through to the later stages.
    List<DocumentValidation> digitalCnhValidations = processDigitalCnh(identificationDocs, order, biometricSource, biometricReferenceId);
    if (digitalCnhValidations.Count > 0)
      return digitalCnhValidations;

    List<DocumentValidation> cnhQRCodeValidations = processCnhQRCode(identificationDocs, order, biometricSource, biometricReferenceId);
    if (cnhQRCodeValidations.Count > 0)
      return cnhQRCodeValidations;

    List<DocumentValidation> cnhValidations = processCnh(identificationDocs, order, biometricSource, biometricReferenceId);
    if (cnhValidations.Count > 0)
      return cnhValidations;

    // The Lite tier accepts the union of both preference lists, so it can match any subtype either
    // the Score or the Pro tier would.
    if (acertpixConfig.Value.DocumentoscopiaLite.IsConfigured()) {
      List<DocumentValidation> documentValidation = processDocumentoscopia(identificationDocs, order, biometricSource, biometricReferenceId,
        DocumentoscopiaScorePreference.Concat(DocumentoscopiaProPreference), DocumentValidationTypes.DataValidDocumentoscopiaLite);
      if (documentValidation.Count > 0)
        return documentValidation;
    }

    if (acertpixConfig.Value.DocumentoscopiaScore.IsConfigured()) {
      List<DocumentValidation> documentValidation = processDocumentoscopia(identificationDocs, order, biometricSource, biometricReferenceId,
        DocumentoscopiaScorePreference, DocumentValidationTypes.DataValidDocumentoscopiaScore);
      if (documentValidation.Count > 0)
        return documentValidation;
    }

    if (acertpixConfig.Value.DocumentoscopiaPro.IsConfigured()) {
      List<DocumentValidation> documentValidation = processDocumentoscopia(identificationDocs, order, biometricSource, biometricReferenceId,
        DocumentoscopiaProPreference, DocumentValidationTypes.DataValidDocumentoscopiaPro);
      if (documentValidation.Count > 0)
        return documentValidation;
    }

    return documentValidations;
  }

  /// <summary>
  /// Matches the first CNH whose part is Digital. The QR code check references the file through the
  /// QR code slot, leaving the front and back empty.
  /// </summary>
  private List<DocumentValidation> processDigitalCnh(List<HolderFile> identificationDocs, BrazilOrder order, BiometricSource biometricSource,
    Guid? biometricReferenceId) {
    List<DocumentValidation> documentValidations = new List<DocumentValidation>();
    HolderFile? cnh = identificationDocs.FirstOrDefault((HolderFile d) => d is { Subtype: HolderFileSubtypes.CNH, DocumentPart: DocumentParts.Digital });
    if (cnh == null)
      return documentValidations;
    if (orderConfig.Value.FaceValidationProvider == FaceValidationProviders.Serpro)
      documentValidations.Add(DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order, null, null, cnh.Id, biometricSource, biometricReferenceId, DocumentValidationTypes.DataValidQRCode));

    return documentValidations;
  }

  /// <summary>
  /// Same shape as processDigitalCnh, but for a CNH uploaded as a QR code part.
  /// </summary>
  private List<DocumentValidation> processCnhQRCode(List<HolderFile> identificationDocs, BrazilOrder order, BiometricSource biometricSource, Guid? biometricReferenceId) {
    List<DocumentValidation> documentValidations = new List<DocumentValidation>();
    HolderFile? cnh = identificationDocs.FirstOrDefault((HolderFile d) => d is { Subtype: HolderFileSubtypes.CNH, DocumentPart: DocumentParts.QRCode });
    if (cnh == null)
      return documentValidations;
    if (orderConfig.Value.FaceValidationProvider == FaceValidationProviders.Serpro)
      documentValidations.Add(DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order, null, null, cnh.Id, biometricSource, biometricReferenceId, DocumentValidationTypes.DataValidQRCode));

    return documentValidations;
  }

  /// <summary>
  /// Accepts either front-part variant and looks for the matching back variant: Front pairs with
  /// Back, DocumentFront with DocumentBack. The back is optional and passed as null when absent.
  /// </summary>
  private List<DocumentValidation> processCnh(List<HolderFile> identificationDocs, BrazilOrder order, BiometricSource biometricSource, Guid? biometricReferenceId) {
    List<DocumentValidation> documentValidations = new List<DocumentValidation>();
    HolderFile? cnh = identificationDocs.FirstOrDefault((HolderFile d) => d is { Subtype: HolderFileSubtypes.CNH, DocumentPart: DocumentParts.Front or DocumentParts.DocumentFront });
    if (cnh == null)
      return documentValidations;

    HolderFile? @reverse = findRelatedDocument(identificationDocs, cnh, cnh.DocumentPart == DocumentParts.Front ? DocumentParts.Back : DocumentParts.DocumentBack);
    if (orderConfig.Value.FaceValidationProvider == FaceValidationProviders.Serpro)
      documentValidations.Add(DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order, null, null, null, biometricSource, biometricReferenceId, DocumentValidationTypes.DataValidFacial));

    // Exactly one documentoscopia type is picked, by priority Lite, then Score, then Facematch,
    // which maps to the Plus type. If none is configured, only the Serpro facial check, if any, is
    // returned.
    DocumentValidationTypes? documentValidationType = null;
    if (acertpixConfig.Value.DocumentoscopiaLite.IsConfigured())
      documentValidationType = DocumentValidationTypes.DataValidDocumentoscopiaLite;
    else if (acertpixConfig.Value.DocumentoscopiaScore.IsConfigured())
      documentValidationType = DocumentValidationTypes.DataValidDocumentoscopiaScore;
    else if (acertpixConfig.Value.Facematch.IsConfigured())
      documentValidationType = DocumentValidationTypes.DataValidDocumentoscopiaPlus;

    if (documentValidationType.HasValue)
      documentValidations.Add(DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order, cnh.Id, @reverse?.Id, null, biometricSource, biometricReferenceId,
        documentValidationType.Value));

    return documentValidations;
  }

  /// <summary>
  /// Candidate forms are tried in a fixed order: a QR code part, then a visual or digital part,
  /// then a front/back pair. The first form present returns a single validation. The returned list
  /// is empty only when no candidate of any form exists.
  /// </summary>
  private List<DocumentValidation> processDocumentoscopia(List<HolderFile> identificationDocs, BrazilOrder order, BiometricSource biometricSource,
    Guid? biometricReferenceId, IEnumerable<HolderFileSubtypes> subtypePreference, DocumentValidationTypes validationType) {
    List<DocumentValidation> documentValidations = new List<DocumentValidation>();
    List<HolderFile> orderedDocuments = identificationDocs.Where((HolderFile d) => subtypePreference.Contains(d.Subtype!.Value)).ToList();

    HolderFile? qrCodeFile = orderedDocuments.FirstOrDefault((HolderFile d) => d.DocumentPart == DocumentParts.QRCode);
    if (qrCodeFile != null) {
      // The photo document is searched over all identification files, not only preferred subtypes.
      // So a QR code of one subtype can be paired with a photo document of another.
      var documentWithPhoto = getDocumentWithPhoto(identificationDocs);

      HolderFile? relatedDocument = null;
      // A back side is looked up only for front-type photo documents. Visual or digital photo
      // documents have no paired back.
      if (documentWithPhoto is { DocumentPart: DocumentParts.Front or DocumentParts.DocumentFront }) {
        relatedDocument = findRelatedDocument(identificationDocs, documentWithPhoto, documentWithPhoto.DocumentPart == DocumentParts.Front ? DocumentParts.Back : DocumentParts.DocumentBack);
      }

      if (documentWithPhoto != null) {
        documentValidations.Add(DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order,
          documentWithPhoto.Id, relatedDocument?.Id, qrCodeFile.Id, biometricSource, biometricReferenceId,
          validationType, requiresManualApproval(documentWithPhoto, validationType) || (relatedDocument != null && requiresManualApproval(relatedDocument, validationType))));
      }
      else {
        // Without any photo document, the check rests on the QR code and the biometric reference
        // alone, with default approval settings.
        documentValidations.Add(DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order, null, null, qrCodeFile.Id, biometricSource, biometricReferenceId, validationType));
      }

      return documentValidations;
    }

    HolderFile? docViz = orderedDocuments.FirstOrDefault((HolderFile d) => d.DocumentPart == DocumentParts.DocumentViz || d.DocumentPart == DocumentParts.Digital);
    if (docViz != null) {
      documentValidations.Add(DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order, docViz.Id, null, null, biometricSource, biometricReferenceId, validationType,
        requiresManualApproval: requiresManualApproval(docViz, validationType)));
      return documentValidations;
    }

    // Walking the preference list rather than the files ranks fronts by preference. Under Score,
    // an RG_Frente front beats a CNH front even if the CNH was uploaded first.
    foreach (HolderFileSubtypes subtype in subtypePreference) {
      HolderFile? cnh = identificationDocs.FirstOrDefault((HolderFile d) => d.Subtype == subtype && d.DocumentPart is DocumentParts.Front or DocumentParts.DocumentFront);
      if (cnh == null) continue;

      HolderFile? @reverse = findRelatedDocument(identificationDocs, cnh, cnh.DocumentPart == DocumentParts.Front ? DocumentParts.Back : DocumentParts.DocumentBack);
      documentValidations.Add(DocumentValidationUtils.CreateDocumentValidation(entitiesRepository.CreateId(), order,
        cnh.Id, @reverse?.Id, null, biometricSource, biometricReferenceId,
        validationType,
        requiresManualApproval: requiresManualApproval(cnh, validationType) || (@reverse != null && requiresManualApproval(@reverse, validationType))));
      // Stops after the first subtype that has a front, so at most one pair is checked.
      break;
    }

    return documentValidations;
  }

  /// <summary>
  /// Pro always needs manual approval. Lite needs it only for a file with a subtype outside the
  /// Score list: an RG_Novo file needs approval, an RG_Frente file does not. Score, Plus and any
  /// other type never need it.
  /// </summary>
  private bool requiresManualApproval(HolderFile file, DocumentValidationTypes validationType) {
    return validationType switch {
      DocumentValidationTypes.DataValidDocumentoscopiaPro => true,
      DocumentValidationTypes.DataValidDocumentoscopiaLite => file.Subtype != null && !DocumentoscopiaScorePreference.Contains(file.Subtype.Value),
      _ => false
    };
  }

  private HolderFile? getDocumentWithPhoto(List<HolderFile> identificationDocs) {
    // The first matching file in document order wins. Both the subtype and the part must qualify,
    // so a back-side part never matches.
    return identificationDocs.FirstOrDefault((HolderFile d) => WithPhotoPreference.Contains(d.Subtype!.Value) && d.DocumentPart is DocumentParts.DocumentViz or DocumentParts.Front or DocumentParts.Digital or DocumentParts.DocumentFront);
  }

  /// <summary>
  /// The copy keeps the same file and biometric references but is always of Lite type, Pending and
  /// flagged for expert review, whatever the source type was.
  /// </summary>
  private DocumentValidation createExpertReviewValidation(BrazilOrder order, DocumentValidation documentValidation) {
    DocumentValidation manualValidation = new DocumentValidation {
      Id = entitiesRepository.CreateId(),
      DocumentFrontId = documentValidation.DocumentFrontId,
      DocumentBackId = documentValidation.DocumentBackId,
      DocumentQRCodeId = documentValidation.DocumentQRCodeId,
      BiometricSource = documentValidation.BiometricSource,
      BiometricReferenceId = documentValidation.BiometricReferenceId,
      OrderId = order.Id,
      Status = DocumentValidationStatus.Pending,
      Type = DocumentValidationTypes.DataValidDocumentoscopiaLite,
      RequiresExpertReview = true
    };
    return manualValidation;
  }

  /// <summary>
  /// The new rows and the event are only queued on the context. The returned ids let the caller
  /// refer to the new checks before they are saved.
  /// </summary>
  public IEnumerable<Guid> RequireExpertReviewValidation(BrazilOrder order, DocumentValidation documentValidation) {
    List<DocumentValidation> validations = requireExpertReviewValidation(order, documentValidation);
    entitiesRepository.Context.AddRange(validations);
    entitiesRepository.AddEvent(requestContext.Agent, EventTypes.RequireExpertReviewValidation, order);
    return validations.Select((DocumentValidation v) => v.Id);
  }

  /// <summary>
  /// Both guards throw before anything is created. Lite must be configured, since the copy is
  /// always a Lite check, and only the four documentoscopia types may be escalated.
  /// </summary>
  private List<DocumentValidation> requireExpertReviewValidation(BrazilOrder order, DocumentValidation documentValidation) {
    if (!acertpixConfig.Value.DocumentoscopiaLite.IsConfigured())
      throw new ApiException(ErrorCodes.ConfigurationError, "Documentoscopia Lite is not configured");

    if (documentValidation.Type is not DocumentValidationTypes.DataValidDocumentoscopiaLite
        and not DocumentValidationTypes.DataValidDocumentoscopiaScore
        and not DocumentValidationTypes.DataValidDocumentoscopiaPlus
        and not DocumentValidationTypes.DataValidDocumentoscopiaPro)
      throw new ApiException(ErrorCodes.InvalidDocumentValidationType, $"Cannot require manual validation for type {documentValidation.Type}");

    return [createExpertReviewValidation(order, documentValidation)];
  }

  /// <summary>
  /// A related side must share subtype and file type and have the requested part. A target without
  /// a subtype never has a related document.
  /// </summary>
  private HolderFile? findRelatedDocument(List<HolderFile> documents, HolderFile targetFile, DocumentParts relatedPart) {
    return targetFile.Subtype == null
      ? null
      : documents.FirstOrDefault((HolderFile d) => d.Subtype == targetFile.Subtype && d.DocumentPart == relatedPart && d.Type == targetFile.Type);
  }
}
