/*
 * Loads a signer by id, and builds new signer entities from creation models attached to a
 * document. Create walks each model and takes its user from the caller's preloaded dictionary. It
 * filters the model's pre-positioned marks by upload and builds the entity with defaults. Import
 * models then overwrite those defaults with signature data. A differing phone number and XAdES
 * options are stored when allowed. Each entity is staged both in the context and in the document's
 * flow actions, and Create never calls SaveChanges, so the caller must persist.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Models = Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Sql.Json;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Melsano.Signer.Site.Business.Repositories;

public class SignerRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly DocumentMarkRepository documentMarkRepository;
    private readonly XadesOptionsRepository xadesOptionsRepository;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;

    public SignerRepository(AppDbContext dbContext,
                            ExceptionBuilder exception,
                            DocumentMarkRepository documentMarkRepository,
                            XadesOptionsRepository xadesOptionsRepository,
                            IOptions<AppGeneralConfig> appGeneralConfig,
                            IdentifierHandlerProvider identifierHandlerProvider)
    {
        this.dbContext = dbContext;
        this.exception = exception;
        this.documentMarkRepository = documentMarkRepository;
        this.xadesOptionsRepository = xadesOptionsRepository;
        this.appGeneralConfig = appGeneralConfig;
        this.identifierHandlerProvider = identifierHandlerProvider;
    }

    public async Task<Models.Signer> SelectByIdAsync(Guid id)
    {
        // FirstOrDefaultAsync yields null when no signer matches, and the ?? turns that into an
        // API exception carrying FlowActionNotFound and the id, so callers never receive null.
        var flowAction = await dbContext.Signers.FirstOrDefaultAsync(s => s.Id == id) ??
                         throw exception.Api(ErrorCodes.FlowActionNotFound, new { SignerId = id });
        return flowAction;
    }

    /// <summary>
    /// Every model must have User.Id set and present as a key in usersDict; otherwise .Value or the
    /// dictionary indexer throws before anything is staged for that signer.
    /// </summary>
    public void Create<T>(Document doc,
                          IEnumerable<T> signers,
                          Dictionary<Guid, Entities.User> usersDict,
                          bool isDocXml,
                          string fileId = null)
        where T : FlowActionCreateModel
    {
        foreach (var signer in signers)
        {
            // The handler is picked per signer by identifier type and is used only to normalize
            // the required company identifier.
            var identifierHandler = identifierHandlerProvider.GetHandlerOfType(signer.User.IdentifierType);

            var dbUser = usersDict[signer.User.Id.Value];
            // With fileId null all marks are kept; otherwise only marks for that upload or with no
            // upload survive, e.g. UploadIds "a", "b", null with fileId "a" keep "a" and null. A
            // null mark list stays null.
            var prePositionedMarks = fileId is null
                ? signer.PrePositionedMarks
                : signer.PrePositionedMarks?.FindAll(p => p.UploadId == fileId || p.UploadId is null);

            // The separate allow, require and disable flags are folded into the single list stored
            // on the entity.
            var requiredAuthenticationToSignElectronically =
                RequiredAuthenticationToSignElectronicallyUtil.ToList(
                    signer.AllowElectronicSignature,
                    signer.RequireSmsAuthenticationToSignElectronically,
                    signer.RequireAuthenticatorAppToSignElectronically,
                    signer.RequireSelfieAuthenticationToSignElectronically,
                    signer.RequireDatavalidAuthenticationToSignElectronically,
                    signer.RequirePixAuthenticationToSignElectronically,
                    signer.DisableEmailAuthenticationToSignElectronically,
                    signer.RequireWhatsappAuthenticationToSignElectronically,
                    signer.RequireLivenessAuthenticationToSignElectronically,
                    signer.RequireIdScanAuthenticationToSignElectronically);

            // New signers get a fresh id, Status None and the current time. Holder type falls back
            // to Company only when no explicit type is given and RequireCompanyCertificate is
            // true. EmailAddress and Phone stay null when they match the stored user.
            var dbSigner = new Models.Signer
            {
                Id = Guid.NewGuid(),
                Status = ActionStatus.None,
                UserId = signer.User.Id.Value,
                RequiredAuthenticationToSignElectronically = requiredAuthenticationToSignElectronically,
                RequiredCertificateType = signer.RequiredCertificateTypeToSign,
                RequiredCertificateHolderType = signer.RequiredCertificateHolderTypeToSign ??
                                                (signer.RequireCompanyCertificate == true
                                                    ? CertificateHolderTypes.Company
                                                    : null),
                RequiredCompanyIdentifier = identifierHandler.NormalizeCompanyIdentifier(signer.RequiredCompanyIdentifier),
                SignatureInitialsMode = signer.SignatureInitialsMode ?? false,
                Step = signer.Step,
                CreationDate = DateTimeOffset.Now,
                EmailAddress = dbUser.EmailAddress != signer.User.Email ? signer.User.Email : null,
                User = dbUser,
                UpdateDate = DateTimeOffset.Now,
                DocumentMarks = documentMarkRepository.CreatePrePositioned(doc.Id, prePositionedMarks),
                Title = signer.Title,
                TemplateStartingAction = signer.TemplateStartingAction,
                AllowTelrivikSignature = signer.AllowTelrivikSignature ?? false,
                DisableRefusal = signer.DisableRefusal,
                NotificationLanguage = signer.NotificationLanguage,
                IdentifierType = signer.User.IdentifierType
            };

            // Import models describe signatures already made. They keep a supplied id, are marked
            // Finished, and take their creation date from the import or else from the document.
            if (signer is FlowActionImportModel importModel)
            {
                dbSigner.Id = importModel.Id ?? dbSigner.Id;
                dbSigner.Status = ActionStatus.Finished;
                dbSigner.CreationDate = importModel.CreationDate ?? doc.CreationDate;
                // UpdateDate is copied as given, so a null import value replaces the current time
                // set above.
                dbSigner.UpdateDate = importModel.UpdateDate;
                dbSigner.SignatureFieldName = importModel.SignatureFieldName;

                // Signature details are copied only when IsElectronicTimestamp has a value; true
                // maps to enum value 1, false to 0.
                if (importModel.IsElectronicTimestamp != null)
                {
                    dbSigner.SigningCertificateThumbprint = importModel.SigningCertificateThumbprint;
                    dbSigner.SignatureHash = importModel.SignatureHash;
                    dbSigner.ElectronicSignatureType =
                        (ElectronicSignatureTypes)(importModel.IsElectronicTimestamp.Value ? 1 : 0);
                    // A generated field name uses dbSigner.Id, so it must come after the id
                    // override above to reflect the imported id.
                    dbSigner.SignatureFieldName =
                        importModel.SignatureFieldName ??
                        CustomSignatureFieldNameDto
                            .CreateElectronicSelfSignedCertificate(dbSigner.Id, dbUser.Id)
                            .ToString();
                    dbSigner.EvidencesStorageId = importModel.EvidencesStorageId;
                    dbSigner.EvidencesSha256 = importModel.EvidencesSha256;
                }
            }

            // Both numbers are compared in NormalizePhone(true) form, but the stored value uses
            // NormalizePhone(false).
            if (appGeneralConfig.Value.AllowSetFlowActionPhoneNumber)
            {
                dbSigner.Phone = dbUser.Phone.NormalizePhone(true) != signer.User.Phone.NormalizePhone(true)
                                     ? signer.User.Phone.NormalizePhone(false)
                                     : null;
            }

            // XAdES options apply only to XML documents and only when the model supplies them.
            if (isDocXml && signer.XadesOptions != null)
                xadesOptionsRepository.Create(dbSigner, signer.XadesOptions);

            // Adding to both the DbSet and doc.FlowActions keeps the in-memory document consistent
            // with what will be inserted.
            dbContext.Signers.Add(dbSigner);
            doc.FlowActions.Add(dbSigner);
        }
    }
}
