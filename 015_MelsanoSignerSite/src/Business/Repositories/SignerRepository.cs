/*
 * Loads signer rows by id and turns flow-action create models into new signer entities attached to
 * a document. Create takes each item's user from a dictionary the caller has already filled. It
 * picks an identifier handler by the item's identifier type and keeps only the pre-positioned
 * marks that belong to the given upload. Imported items then get their stored id, status, dates
 * and signature data laid over the defaults. Each signer is added both to the context and to the
 * document's flow actions, but nothing calls SaveChanges, so the rows are only tracked until the
 * caller saves.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;

public class SignerRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly DocumentMarkRepository documentMarkRepository;
    private readonly XadesOptionsRepository xadesOptionsRepository;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    private readonly IdentifierScopeConfig identifierScopeConfig;

    public SignerRepository(
        AppDbContext dbContext,
        ExceptionBuilder exception,
        DocumentMarkRepository documentMarkRepository,
        XadesOptionsRepository xadesOptionsRepository,
        IOptions<AppGeneralConfig> appGeneralConfig,
        IdentifierHandlerProvider identifierHandlerProvider,
        IOptions<IdentifierScopeConfig> identifierScopeConfig
    )
    {
        // The scope config is unwrapped once here, while appGeneralConfig stays wrapped and is
        // read through Value each time Create runs.
        this.identifierScopeConfig = identifierScopeConfig.Value;
        this.dbContext = dbContext;
        this.exception = exception;
        this.documentMarkRepository = documentMarkRepository;
        this.xadesOptionsRepository = xadesOptionsRepository;
        this.appGeneralConfig = appGeneralConfig;
        this.identifierHandlerProvider = identifierHandlerProvider;
    }

    /// <summary>
    /// Never returns null: a missing id becomes an API error with SignerNotFoundById, and the id is
    /// passed along as error data.
    /// </summary>
    public async Task<Entities.Signer> SelectByIdAsync(Guid id)
    {
        var res = await dbContext.Signers.FirstOrDefaultAsync(s => s.Id == id);
        return res ?? throw exception.Api(ErrorCodes.SignerNotFoundById, new { Id = id });
    }


    /// <summary>
    /// Each item.User.Id must be non-null and must be a key in usersDict. Otherwise Value throws
    /// InvalidOperationException, or the indexer throws KeyNotFoundException.
    /// </summary>
    public void Create<T>(Document doc, IEnumerable<T> signers, Dictionary<Guid, User> usersDict, bool isDocXml, string fileId = null)
        where T : FlowActionCreateModel
    {
        foreach (var item in signers)
        {
            var identifierHandler = identifierHandlerProvider.GetHandlerOfType(item.User.IdentifierType);

            var user = usersDict[item.User.Id!.Value];
            // With no fileId every mark is kept. Otherwise only marks for that upload, plus marks
            // with no upload, are kept: for marks with UploadId "a", "b" and null and fileId "a",
            // the "a" and null marks remain. A null mark list stays null.
            List<PrePositionedDocumentMarkModel> renamePreferences = fileId == null
                ? item.PrePositionedMarks
                : item.PrePositionedMarks?.FindAll(p => p.UploadId == fileId || p.UploadId == null);

            var auth = RequiredAuthenticationToSignElectronicallyUtil.ToList(
                item.AllowElectronicSignature,
                item.RequireSmsAuthenticationToSignElectronically,
                item.RequireAuthenticatorAppToSignElectronically,
                item.RequireSelfieAuthenticationToSignElectronically,
                item.RequireDatavalidAuthenticationToSignElectronically,
                item.RequirePixAuthenticationToSignElectronically!,
                item.DisableEmailAuthenticationToSignElectronically!,
                item.RequireWhatsappAuthenticationToSignElectronically,
                item.RequireLivenessAuthenticationToSignElectronically,
                item.RequireIdScanAuthenticationToSignElectronically
            );
            // The holder type given explicitly wins. If none is given, RequireCompanyCertificate
            // true gives Pj, and false or null leaves it null. EmailAddress is stored only when
            // the item's email differs from the user's address, and is null otherwise.
            var signer = new Entities.Signer
            {
                Id = Guid.NewGuid(),
                Status = ActionStatus.Created,
                Step = item.Step,
                CreationDate = DateTimeOffset.Now,
                UpdateDate = DateTimeOffset.Now,
                UserId = item.User.Id!.Value,
                User = user,
                RequiredAuthenticationToSignElectronically = auth,
                RequiredCertificateType = item.RequiredCertificateTypeToSign,
                RequiredCertificateHolderType = item.RequiredCertificateHolderTypeToSign ?? (item.RequireCompanyCertificate.GetValueOrDefault() ? CertificateHolderTypes.Pj : null),
                RequiredCompanyIdentifier = identifierHandler.NormalizeCompanyIdentifier(item.RequiredCompanyIdentifier),
                SignatureInitialsMode = item.SignatureInitialsMode ?? default,
                EmailAddress = user.EmailAddress != item.User.Email ? item.User.Email : null,
                DocumentMarks = documentMarkRepository.CreatePrePositioned(doc.Id, renamePreferences),
                Title = item.Title,
                TemplateStartingAction = item.TemplateStartingAction,
                AllowTelrivikSignature = item.AllowTelrivikSignature ?? false,
                OperatorEmail = item.OperatorEmail.TrimToNull(),
                DisableRefusal = item.DisableRefusal,
                NotificationLanguage = item.NotificationLanguage,
                IdentifierType = item.User.IdentifierType,
                IdentifierNotInformed = identifierScopeConfig.IsIdentifierNotInformed(item.User.IdentifierType, item.User.Identifier),
            };
            // An imported action keeps its own id when one is supplied and is set to Approved. Its
            // creation date falls back to the document's creation date, and its update date is
            // copied as it is.
            if (item is FlowActionImportModel import)
            {
                signer.Id = import.Id ?? signer.Id;
                signer.Status = ActionStatus.Approved;
                signer.CreationDate = import.CreationDate ?? doc.CreationDate;
                signer.UpdateDate = import.UpdateDate;
                signer.SignatureFieldName = import.SignatureFieldName;
                // Signature data is copied only when IsElectronicTimestamp is set: true maps to
                // Timestamp and false to SelfSigned.
                if (import.IsElectronicTimestamp != null)
                {
                    signer.SigningCertificateThumbprint = import.SigningCertificateThumbprint;
                    signer.SignatureHash = import.SignatureHash;
                    signer.ElectronicSignatureType = import.IsElectronicTimestamp.Value ? ElectronicSignatureTypes.Timestamp : ElectronicSignatureTypes.SelfSigned;
                    // This runs after the id has been replaced above, so a generated field name
                    // uses the signer's final id. A field name supplied by the import is never
                    // overwritten.
                    signer.SignatureFieldName ??= CustomSignatureFieldNameDto.CreateElectronicSelfSignedCertificate(signer.Id, user.Id).ToString();
                    signer.EvidencesStorageId = import.EvidencesStorageId;
                    signer.EvidencesSha256 = import.EvidencesSha256;
                }
            }
            // Both phones are compared in their normalized form. The item's phone is stored
            // (normalized with onlyDigits false) only when it differs from the user's phone, and
            // is null otherwise.
            if (appGeneralConfig.Value.AllowSetFlowActionPhoneNumber)
            {
                signer.Phone = user.Phone.NormalizePhone() != item.User.Phone.NormalizePhone()
                        ? item.User.Phone.NormalizePhone(onlyDigits: false)
                        : null;
            }
            // XAdES options apply only to XML documents, and only when the item supplies them.
            if (isDocXml && item.XadesOptions is not null)
            {
                xadesOptionsRepository.Create(signer, item.XadesOptions);
            }
            dbContext.Signers.Add(signer);
            doc.FlowActions.Add(signer);
        }
    }
}
