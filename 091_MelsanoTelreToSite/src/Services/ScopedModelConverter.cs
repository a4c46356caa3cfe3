/*
 * Builds API models from site entities. Each method first fetches what the model needs from
 * SubscriptionCache, EntitiesRepository, the bio repositories, PkiContext or TransactionService,
 * then hands the entity and that data to the shared ModelConverter. In the asynchronous overloads,
 * the converter call comes last, after every awaited load has finished. The transaction overload
 * loads nothing: it builds bio session references from collections already on the transaction and
 * fills a details model. The class keeps no state beyond its injected services.
 */
using System.Collections.Concurrent;
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Subjects;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.ClientAppApi.SecurityContexts;
using Melsano.TelreTo.Site.ClientAppApi.Transactions;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FortFace;
using BioSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioSessionModel;
using FortFaceSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.FortFaceSessionModel;

namespace Melsano.TelreTo.Site.Services;

public class ScopedModelConverter(
    ModelConverter modelConverter,
    EntitiesRepository entitiesRepository,
    SubscriptionCache subscriptionCache,
    BioIdentificationDocumentsRepository bioDocumentsRepository,
    BioSessionsRepository bioSessionsRepository,
    FaceTecRepository faceTecRepository,
    FortFaceRepository fortFaceRepository,
    TransactionService transactionService,
    PkiContext pkiContext
)
{
    private readonly ModelConverter modelConverter = modelConverter;
    private readonly EntitiesRepository entitiesRepository = entitiesRepository;
    private readonly SubscriptionCache subscriptionCache = subscriptionCache;
    private readonly BioIdentificationDocumentsRepository bioDocumentsRepository = bioDocumentsRepository;
    private readonly BioSessionsRepository bioSessionsRepository = bioSessionsRepository;
    private readonly FaceTecRepository faceTecRepository = faceTecRepository;
    private readonly FortFaceRepository fortFaceRepository = fortFaceRepository;
    private readonly TransactionService transactionService = transactionService;
    private readonly PkiContext pkiContext = pkiContext;

    /// <param name="sub">If null, will be loaded from database</param>
    /// <param name="signerCertificate">If null, will be loaded from database (only applies is session has certificate set)</param>
    /// <param name="signatures">If null, will be loaded from database</param>
    public async Task<SignatureSessionModel> ToModelAsync(SignatureSession session, Subscription? sub = null,
        PKCertificate? signerCertificate = null, IEnumerable<Signature>? signatures = null
    )
    {
        // Each optional argument is loaded only when it is null, so a caller that already holds
        // one skips that lookup. An empty signatures sequence is not reloaded, because only null
        // triggers the load.
        if (sub is null)
        {
            sub = await subscriptionCache.GetAsync(session.SubscriptionId);
        }

        if (signatures is null)
        {
            signatures = await entitiesRepository.GetSignatureSessionSignaturesAsync(session.Id);
        }

        // When the session has no CertificateId and no certificate was passed, the converter
        // receives null.
        if (session.CertificateId != null && signerCertificate is null)
        {
            // If no certificate was provided, reload it from database
            signerCertificate = await pkiContext.GetRequiredPKCertificateAsync(session.CertificateId.Value);
        }

        return modelConverter.ToModel(session, sub, signerCertificate, signatures);
    }

    /// <summary>
    /// Always makes three lookups in sequence: the subscription from the cache, then the signatures
    /// and the metadata by document id.
    /// </summary>
    public async Task<DocumentModel> ToModelAsync(Document document)
    {
        var sub = await subscriptionCache.GetAsync(document.SubscriptionId);
        var signers = await entitiesRepository
            .GetDocumentSignaturesAsync(document.Id);
        var docMetadata = await entitiesRepository.GetDocumentMetadataAsync(document.Id);
        return modelConverter.ToModel(document, sub, signers, docMetadata);
    }

    /// <summary>
    /// The security context's id selects its items.
    /// </summary>
    public async Task<SecurityContextModel> ToFullModelAsync(SecurityContext securityContext)
    {
        // Only items of type TrustedRoot are loaded, as the service stores the roots it adds, so
        // other security context item types never show up in the full model.
        var itens = await entitiesRepository.GetSecurityContextItemsAsync(securityContext.Id, SecurityContextItemTypes.TrustedRoot);
        return modelConverter.ToModel(securityContext, itens);
    }

    /// <summary>
    /// Fetches the stored data for the document through the bio documents repository and passes it
    /// to the converter along with the entity.
    /// </summary>
    public async Task<BioSubjectIdentificationDocumentModel> ToModelAsync(BioIdentificationDocument document)
    {
        var data = await bioDocumentsRepository.GetDocumentDataAsync(document);
        return modelConverter.ToModel(document, data);
    }

    /// <summary>
    /// The five awaited loads run one after another and finish before the conversion. The
    /// conversion callback then reads the session's Connections, FortFaceSessions,
    /// DatavalidSessions, FaceTecSessions and DataBlobs lists. T lets the caller choose the
    /// BioSessionModel subtype to build.
    /// </summary>
    public async Task<T> ToModelAsync<T>(BioSession bioSession, Action<T>? initializer = null)
        where T : BioSessionModel, new()
    {
        await fortFaceRepository.LoadAllSessionsAsync(bioSession);
        await faceTecRepository.LoadAllAttemptsAsync(bioSession);
        await bioSessionsRepository.LoadConnectionsAsync(bioSession);
        await bioSessionsRepository.LoadDatavalidSessionsAsync(bioSession);
        await bioSessionsRepository.LoadDatablobsAsync(bioSession);
        return modelConverter.ToModel<T>(bioSession, model =>
        {
            model.TrustedOrigin = bioSession.TrustedOrigin;
            model.PlatformPreference = bioSession.PlatformPreference;
            model.ImplicitFromFaceTecSession = bioSession.ImplicitFromFaceTecSession;
            model.AbortReason = bioSession.AbortReason;
            model.ResultBlobVersion = bioSession.ResultBlobVersion;
            // ConvertAll maps each list element by element through the converter overload for its
            // type. FortFaceSessions names the generic overload's type argument explicitly.
            model.Connections = bioSession.Connections.ConvertAll(modelConverter.ToModel);
            model.FortFaceSessions = bioSession.FortFaceSessions.ConvertAll(modelConverter.ToModel<FortFaceSessionModel>);
            model.DatavalidSessions = bioSession.DatavalidSessions.ConvertAll(modelConverter.ToModel);
            model.FaceTecSessions = bioSession.FaceTecSessions.ConvertAll(modelConverter.ToModel);
            model.DataBlobs = bioSession.DataBlobs.ConvertAll(modelConverter.ToModel);

            // The caller's initializer runs last, so it sees the filled model and can overwrite
            // anything set above.
            initializer?.Invoke(model);
        });
    }

    public TransactionDetailsModel ToModel(Transaction transaction)
    {
        var bioSessions = new List<TransactionBioSessionReference>();
        // With a null collection the lifted comparison null > 0 is false, so both null and empty
        // lists are skipped.
        if (transaction.FaceTecAttempts?.Count > 0)
        {
            // An attempt is referenced through its parent session's BioSessionId, with the
            // attempt's own id as ChildId and its Date.
            bioSessions.AddRange((transaction.FaceTecAttempts?.ConvertAll(fta => new TransactionBioSessionReference()
            {
                BioSessionId = fta.Session.BioSessionId,
                ChildId = fta.Id,
                Date = fta.Date,
            }))!);
        }

        // References are appended in this order: attempts, then sessions, then monthly sessions.
        // They are not sorted by date.
        if (transaction.FaceTecSessions?.Count > 0)
        {
            bioSessions.AddRange((transaction.FaceTecSessions?.ConvertAll(fts => new TransactionBioSessionReference()
            {
                BioSessionId = fts.BioSessionId,
                ChildId = fts.Id,
                Date = fts.DateStarted,
            }))!);
        }

        // Monthly liveness sessions use the same shape as FaceTec sessions, with DateStarted as
        // the date.
        if (transaction.FaceTecLiveness3dMonthlySessions?.Count > 0)
        {
            bioSessions.AddRange((transaction.FaceTecLiveness3dMonthlySessions?.ConvertAll(fts => new TransactionBioSessionReference()
            {
                BioSessionId = fts.BioSessionId,
                ChildId = fts.Id,
                Date = fts.DateStarted,
            }))!);
        }
        // A null tier leaves TimestampTier null instead of producing a summary.
        var timestampTier = transactionService.GetTierFromTransaction(transaction);
        // The details model is built first with the detail-only fields. It is then passed with the
        // transaction to FillTransactionSummary, whose result is returned.
        return modelConverter.FillTransactionSummary<TransactionDetailsModel>(transaction,
            new TransactionDetailsModel()
            {
                Details = transaction.Details,
                TimestampTier = timestampTier != null ? modelConverter.ToSummary(timestampTier) : null,
                BioSessions = bioSessions,
                Success = TransactionService.GetSuccessInformation(transaction),
                Liveness3dMonthlyUserTier = TransactionService.GetLiveness3dMonthlyUserTier(transaction),                
            });
    }
}
