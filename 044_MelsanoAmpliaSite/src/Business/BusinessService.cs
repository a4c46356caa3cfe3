/*
 * Manages certificate authorities and issues certificates from them, over one shared
 * EntitiesRepository unit of work. A new CA is checked against its key's stored CSR, gets root or
 * intermediate defaults, has its certificate content stored and is saved inactive. Updates and
 * deletes are refused for fields that certificates or CRLs already depend on. Issuing checks an
 * optional agreement signature, picks the identity or attribute path from the order kind and saves
 * the result in a transaction that only one certificate per order can win. In each method, events
 * are added before SaveChangesAsync, and propagation or webhook jobs are enqueued only after the
 * save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.CAs;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.CertificateFormatting;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.ParentIntegration;
using Melsano.Amplia.Site.Jobs;
using Melsano.Amplia.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using Certificate = Melsano.Amplia.Site.Entities.Certificate;
using PkiCertificate = Melsano.Pki.Certificate;

namespace Melsano.Amplia.Site.Business;


public partial class BusinessService : EngineBusinessService<EntitiesRepository, AppDbContext, RoleAuthorizationService, SubscriptionMapper, SubscriptionCache, MailFormatter, ModelConverter, ParentIntegrationHelper,
    Subscription, Agent, User, Entities.Application, SubscriptionAccess, ApplicationKey,
    SubscriptionData, SubscriptionModel, UserData, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel,
    EventTypes, EntityTypes, ErrorCodes, Roles, RootRoles, Permissions,
    BlobStorageFolders>
{
    #region Private methods

    /// <summary>
    /// Builds and saves a CA for a key whose certificate is already decoded. The subject public key
    /// in the key's stored CSR must be equivalent to the certificate's key, otherwise nothing is
    /// stored or saved.
    /// </summary>
    private async Task<CA> createCAAsync(string name, SigningKey key, PKCertificate pkCert, bool isFinal, Certificate certEntity, CertificateKinds kind)
    {
        // The subscription is read first because its propagation settings are needed once the CA
        // is saved.
        Subscription sub = await SubscriptionCache.GetAsync(key.SubscriptionId);

        PublicKey publicKey = (await keyCsrStore.GetCsrAsync(key)).SubjectPublicKey;
        if (!publicKey.IsEquivalent(pkCert.SubjectPublicKey))
        {
            throw new ApiException(ErrorCodes.IncorrectCertificatePublicKey, "The certificate's public key does not match the key");
        }
        // Self-signed certificates get the root CRL defaults and others the intermediate ones. For
        // a self-signed root with a non-random serial of 1, numbering starts at 2, after the
        // root's own serial; otherwise it starts at 1. The CA is created inactive and must go
        // through ActivateCAAsync before IssueCertificateAsync accepts it.
        CA ca = new CA
        {
            Id = combProvider.Create(),
            Key = key,
            Name = name,
            SubjectName = pkCert.SubjectDisplayName,
            Certificate = certEntity,
            CrlIssuePeriod = pkCert.IsSelfSigned
                ? Constants.DefaultRootCACrlIssuePeriod
                : Constants.DefaultIntermediateCACrlIssuePeriod,
            CrlIssueValidity = pkCert.IsSelfSigned
                ? Constants.DefaultRootCACrlIssueValidity
                : Constants.DefaultIntermediateCACrlIssueValidity,
            InitialCertificateNumber = pkCert.IsSelfSigned && !CryptoUtil.IsRandomSerialNumber(pkCert.SerialNumber)
                ? (int)pkCert.SerialNumber + 1
                : 1,
            InitialCrlNumber = 1,
            IsFinal = isFinal,
            IsActive = false,
            Kind = kind
        };
        // The content is stored before the entity is added, so the entity carries its content info
        // when it is first saved.
        ca.SetContentInfo(await caCertificateStore.PutAsync(ca, pkCert.EncodedValue));

        EntitiesRepository.AddEntity(ca);
        addEvent(EventTypes.CACreated, ca);
        await EntitiesRepository.SaveChangesAsync();

        // Runs after the save, so the CA row exists when the jobs run. The subscription's own list
        // of blob services is used if set, otherwise the site-wide configured list.
        PropagateCACertificateJob.EnqueueAll(jobScheduler, ca.Id, sub.CACertPropagationBlobServices ?? ampliaConfig.Value.CACertPropagationBlobServicesList);

        return ca;
    }

    #endregion


    #region Public methods

    /// <summary>
    /// Counts certificates and CRLs with separate queries. The flag passed is true only when no
    /// certificate has been issued, the same condition that renaming and DeleteCAAsync require. The
    /// stored certificate may come back null.
    /// </summary>
    public async Task<CAModel> GetModelAsync(CA ca, bool fillContent = false)
    {
        int certificatesIssued = await EntitiesRepository.Certificates.CountAsync(c => c.CAId == ca.Id);
        int crlsIssued = await EntitiesRepository.Crls.CountAsync(c => c.CAId == ca.Id);

        PKCertificate? pkCert = await caCertificateStore.GetPKCertificateAsync(ca);

        return ModelConverter.ToModel(ca, pkCert, fillContent, certificatesIssued == 0, certificatesIssued, crlsIssued);
    }

    /// <summary>
    /// A null field in the request leaves that setting unchanged. Checks run field by field and
    /// throw on the first failure. Events, the save and propagation happen only when at least one
    /// field was applied.
    /// </summary>
    public async Task<CA> UpdateCAAsync(CA ca, UpdateCARequest request)
    {
        Subscription sub = await SubscriptionCache.GetAsync(ca.Key.SubscriptionId);

        // Loaded up front so deletions can only target this CA's own chain items; an id belonging
        // to another CA is not found and throws.
        List<CertificateChainItem> certificateChainItens = await EntitiesRepository.GetCACertificateChainItemsAsync(ca.Id);

        // Evaluated once and shared by the rename check and the initial-number check.
        bool certsIssued = await EntitiesRepository.Certificates.AnyAsync(c => c.CAId == ca.Id);

        bool updated = false;
        bool propagateCaCert = false;
        if (request.Name != null)
        {
            // Null means no change, but an empty string is rejected.
            if (string.IsNullOrEmpty(request.Name))
            {
                throw new ApiException(ErrorCodes.InvalidRequest, "The CA name cannot be empty");
            }
            // The comparison ignores case, so a change of case only, for example "Root CA" to
            // "ROOT CA", skips both the issued-certificates check and the availability check and
            // is still applied.
            if (!request.Name.Equals(ca.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (certsIssued)
                {
                    throw new ApiException(ErrorCodes.ForbiddenOperation, $"Cannot rename CA {ca.Id} ({ca.Name}) because it has already issued certificates");
                }
                await checkCANameAvailabilityAsync(request.Name);
            }
            ca.Name = request.Name;
            updated = true;
        }

        if (request.InitialCertificateNumber != null)
        {
            // Numbering must start at 1 or above and can only change before the first certificate
            // is issued.
            if (request.InitialCertificateNumber < 1)
            {
                throw new ApiException(ErrorCodes.InvalidRequest, "The initial certificate number must be >= 1");
            }
            if (certsIssued)
            {
                throw new ApiException(ErrorCodes.ForbiddenOperation, $"Cannot change the initial certificate number of CA {ca.Id} ({ca.Name}) because it has already issued certificates");
            }
            ca.InitialCertificateNumber = request.InitialCertificateNumber.Value;
            updated = true;
        }

        if (request.InitialCrlNumber != null)
        {
            if (request.InitialCrlNumber < 1)
            {
                throw new ApiException(ErrorCodes.InvalidRequest, "The initial CRL number must be >= 1");
            }
            // Queried only when a new CRL number is requested, since this is the only field tied
            // to CRLs.
            bool crlsIssued = await EntitiesRepository.Crls.AnyAsync(c => c.CAId == ca.Id);
            if (crlsIssued)
            {
                throw new ApiException(ErrorCodes.ForbiddenOperation, $"Cannot change the initial CRL number of CA {ca.Id} ({ca.Name}) because it has already issued CRLs");
            }
            ca.InitialCrlNumber = request.InitialCrlNumber.Value;
            updated = true;
        }

        // Requested values are merged into the CA before the comparison, so updating one field
        // alone is still checked against the stored other. With a period of 2 and a validity of 7,
        // a request that sets only the period to 10 fails because 7 < 10.
        if (request.CrlIssuePeriod != null || request.CrlIssueValidity != null)
        {
            if (request.CrlIssuePeriod != null)
            {
                ca.CrlIssuePeriod = request.CrlIssuePeriod.Value;
            }
            if (request.CrlIssueValidity != null)
            {
                ca.CrlIssueValidity = request.CrlIssueValidity.Value;
            }
            if (ca.CrlIssueValidity < ca.CrlIssuePeriod)
            {
                throw new ApiException(ErrorCodes.InvalidRequest, $"The issuing validity ({ca.CrlIssueValidity}) cannot be shorter than the issuing period ({ca.CrlIssuePeriod})");
            }
            updated = true;
        }

        if (request.CertificateChainType != null)
        {
            // The chain type changes what gets published with the CA certificate, so propagation
            // is requested.
            ca.CertificateChainType = request.CertificateChainType.Value;
            updated = true;
            propagateCaCert = true;
        }

        if (request.CertificatesToAdd?.Any() == true)
        {
            foreach (UploadModel certificateToAdd in request.CertificatesToAdd)
            {
                // Each upload is read and decoded, so an upload that is not a certificate throws
                // before any item is added for it. The subject name is cropped to 200 characters.
                // The blob is copied, not moved, to the chain-item folder under the new item's id.
                byte[] rawCert = await BlobStorage.GetAsync(BlobStorageFolders.Uploads, certificateToAdd.Id);
                PKCertificate cert = PKCertificate.Decode(rawCert);
                CertificateChainItem certificateChainItem = new CertificateChainItem
                {
                    Id = combProvider.Create(),
                    CA = ca,
                    SubjectName = cert.SubjectDisplayName.Crop(200),
                };
                await BlobStorage.CopyAsync(BlobStorageFolders.Uploads, certificateToAdd.Id, BlobStorageFolders.CertificateChainItems, certificateChainItem.Id);
                await EntitiesRepository.AddEntityAsync(certificateChainItem);
            }
            updated = true;
            propagateCaCert = true;
        }

        if (request.CertificatesToDelete?.Any() == true)
        {
            foreach (Guid certificateToDelete in request.CertificatesToDelete)
            {
                // Searches the list loaded at the start, so items added earlier in this same
                // request cannot be deleted here.
                CertificateChainItem? cci = certificateChainItens.FirstOrDefault(cci => cci.Id == certificateToDelete);
                if (cci == null)
                {
                    throw new ApiException(ErrorCodes.CertificateChainItemNotFound, $"Certificate chain item to delete not found: {certificateToDelete}");
                }
                EntitiesRepository.DeleteEntity(cci);
            }
            updated = true;
            propagateCaCert = true;
        }

        // All changes from this request are saved in one call.
        if (updated)
        {
            addEvent(EventTypes.CAUpdated, ca);
            await EntitiesRepository.SaveChangesAsync();
        }

        // Enqueued only after the save, so the jobs see the updated chain.
        if (propagateCaCert)
        {
            PropagateCACertificateJob.EnqueueAll(jobScheduler, ca.Id, sub.CACertPropagationBlobServices ?? ampliaConfig.Value.CACertPropagationBlobServicesList);
        }

        return ca;
    }
    public async Task<GetCertificateChainResponse> GetCACertificateChainAsync(CA ca)
    {
        List<CertificateChainItem> certificateChainItems = await EntitiesRepository.GetCACertificateChainItemsAsync(ca.Id);
        return new GetCertificateChainResponse
        {
            CertificateChainItens = certificateChainItems.Select(cci => ModelConverter.ToModel(cci)).ToList(),
        };
    }

    /// <summary>
    /// Looks the item up by id alone, with no CA filter, and throws when it does not exist.
    /// </summary>
    public async Task<CertificateChainItem> GetCACertificateChainItemAsync(Guid id)
    {
        CertificateChainItem? cci = await EntitiesRepository.CertificateChainItems
            .Where(cci => cci.Id == id)
            .FirstOrDefaultAsync();
        if (cci == null)
        {
            throw new ApiException(ErrorCodes.CertificateChainItemNotFound, $"Certificate chain item to delete not found: {id}");
        }
        return cci;
    }

    /// <summary>
    /// Returns the open blob stream, which the caller must dispose, together with the DER
    /// certificate content type and a sanitized "&lt;subject&gt;.cer" file name.
    /// </summary>
    public async Task<(Stream, string, string)> GetCACertificateChainItemFileAsync(CertificateChainItem cci)
    {
        Stream stream = await BlobStorage.OpenReadAsync(BlobStorageFolders.CertificateChainItems, cci.Id);
        return (stream, "application/pkix-cert", Util.SanitizeFileName(cci.SubjectName) + ".cer");
    }

    /// <summary>
    /// Deletion is refused once any certificate exists; issued CRLs are not checked. The event text
    /// captures the name and key before the entity is removed.
    /// </summary>
    public async Task DeleteCAAsync(CA ca)
    {
        bool certsIssued = await EntitiesRepository.Certificates.AnyAsync(c => c.CAId == ca.Id);
        if (certsIssued)
        {
            throw new ApiException(ErrorCodes.CACannotBeDeleted, $"Cannot delete CA {ca.Id} ({ca.Name}) because it has already issued certificates");
        }
        addEvent(EventTypes.CADeleted, ca, $"Name: {ca.Name}, Key: {ca.KeyId} ({ca.Key.Name})");
        EntitiesRepository.DeleteEntity(ca);
        await EntitiesRepository.SaveChangesAsync();
    }

    public async Task ActivateCAAsync(CA ca)
    {
        // A repeated activation is reported as an InvalidOperationException rather than an
        // ApiException.
        if (ca.IsActive)
        {
            throw new InvalidOperationException($"The CA {ca.Id} ({ca.Name}) is already active");
        }
        // A CA whose key was deleted cannot be activated, but an active one can still be
        // deactivated below.
        if (ca.Key.IsDeleted)
        {
            throw new ApiException(ErrorCodes.IssuingKeyDeleted, $"The key of the CA {ca.Name} ({ca.Id}) has been deleted");
        }
        ca.IsActive = true;
        addEvent(EventTypes.CAActivated, ca);
        await EntitiesRepository.SaveChangesAsync();
        Logger.LogInformation(EventIds.CAActivated, "Activated CA {CAId} ({CAName})", ca.Id, ca.Name);
    }

    public async Task DeactivateCAAsync(CA ca)
    {
        if (!ca.IsActive)
        {
            throw new InvalidOperationException($"The CA {ca.Id} ({ca.Name}) is not active");
        }
        ca.IsActive = false;
        addEvent(EventTypes.CADeactivated, ca);
        await EntitiesRepository.SaveChangesAsync();
        Logger.LogInformation(EventIds.CADeactivated, "Deactivated CA {CAId} ({CAName})", ca.Id, ca.Name);
    }

    public async Task<bool> IsCANameAvailableAsync(string name)
    {
        // Exact equality evaluated by the database query; UpdateCAAsync compares names ignoring
        // case before calling here.
        bool match = await EntitiesRepository.CAs.AnyAsync(a => a.Name == name);
        return !match;
    }

    /// <summary>
    /// Enforces a unique CA name and at most one CA per key before creation.
    /// </summary>
    private async Task checkCACreateParametersAsync(string name, SigningKey key)
    {
        await checkCANameAvailabilityAsync(name);

        CA? otherCA = await EntitiesRepository.GetCAAssociatedToKeyAsync(key);
        if (otherCA != null)
        {
            throw new ApiException(ErrorCodes.KeyAlreadyAssociatedWithCA, $"The key {key.Id} ({key.Name}) is already associated with CA {otherCA.Id} ({otherCA.Name})");
        }
    }

    private async Task checkCANameAvailabilityAsync(string name)
    {
        bool available = await IsCANameAvailableAsync(name);
        if (!available)
        {
            throw new ApiException(ErrorCodes.CANameInUse, $"A CA already exists with name '{name}'");
        }
    }

    /// <summary>
    /// Issues a certificate for an unfulfilled order from its CA. The certificate is signed before
    /// persistence, so a losing concurrent request signs a certificate that is then discarded.
    /// </summary>
    public async Task<(Certificate, PkiCertificate)> IssueCertificateAsync(
        Order order, string? csr, KeyMedia? keyMedia, Guid? keyId = null,
        DocumentSignatureSession? agreementSignatureSession = null, byte[]? agreementSignature = null)
    {
        // Both agreement arguments must be given together or not at all.
        if ((agreementSignatureSession != null) != (agreementSignature != null))
        {
            throw new ArgumentException("Either specify agreementSignatureSession and agreementSignature or none of them");
        }

        // An early rejection only: two concurrent calls can both pass it, so the conditional
        // UPDATE further down is the real guard.
        if (order.CertificateId != null)
        {
            throw new ApiException(ErrorCodes.OrderFulfilled, $"The order has already been fulfilled: {order.Id}");
        }

        // The agreement hash is verified with the CSR's public key, using the signature algorithm
        // derived from the key algorithm and the session's digest algorithm. This requires the csr
        // argument itself to be present.
        if (agreementSignature != null)
        {
            Csr csr2 = Csr.Decode(csr!);
            var sigAlg = csr2.SubjectPublicKey.Algorithm.GetSignatureAlgorithm(agreementSignatureSession!.DigestAlgorithm.ToPki());
            var csp = sigAlg.GetCsp(csr2.SubjectPublicKey);
            if (!csp.VerifyHash(agreementSignatureSession!.ToSignHash, agreementSignature))
            {
                throw new ApiException(ErrorCodes.IncorrectAgreementSignature, "The agreement signature is incorrect");
            }
        }

        CA ca = await EntitiesRepository.GetRequiredCAAsync(order.CAId);
        // Issuing is refused while the CA is inactive.
        checkCAIsActive(ca);

        ICAService caService = caServiceFactory.GetService(ca);
        PKCertificateWithKey caCertWithKey = await caService.GetCertificateWithKeyAsync();

        ICertificateFormatter certFormatter = certificateFormatterProvider.GetCertificateFormatter(order.Format);

        Subscription sub = await SubscriptionCache.GetAsync(ca.Key.SubscriptionId);
        // Access and OCSP domains are taken from the subscription that owns the CA's key.
        List<string> accessDomains = getAccessDomains(sub), ocspDomains = getOcspDomains(sub);

        bool isCA = false;
        bool isFinalCA = false;

        PkiCertificate pkiCert;
        if (order.Kind == CertificateKinds.Identity)
        {
            // Without a CSR, the CSR stored for the given key is used, so one of the two must be
            // provided.
            if (string.IsNullOrEmpty(csr))
            {
                if (keyId == null)
                {
                    throw new ApiException(ErrorCodes.CsrNotProvided, "A CSR or associated key is required to issue a public key certificate");
                }
                SigningKey key = await keyService.GetKeyAsync(keyId.Value);
                csr = await keyCsrStore.GetAsync(key);
            }

            (pkiCert, isCA, isFinalCA) = issuePKCertificate(order, csr, keyMedia, ca, certFormatter, caCertWithKey, accessDomains, ocspDomains);
        }
        else if (order.Kind == CertificateKinds.Attribute)
        {
            // Attribute certificates have no subject key, so a CSR or key is rejected.
            if (!string.IsNullOrEmpty(csr) || keyId != null)
            {
                throw new ApiException(ErrorCodes.UnexpectedCsrOrKeyInRequest, "A CSR and/or key are not expected when issuing attribute certificates");
            }

            pkiCert = issueAttributeCertificate(order, ca, certFormatter, caCertWithKey, accessDomains, ocspDomains);
        }
        else
        {
            throw new NotSupportedException();
        }

        // IsFinalCA stays null for certificates that are not CAs.
        var certEntity = new Certificate
        {
            Id = combProvider.Create(),
            CAId = ca.Id,
            Alias = order.Alias,
            SubjectName = pkiCert.SubjectDisplayName,
            SerialNumber = pkiCert.SerialNumber.ToString(),
            DateIssued = timeProvider.Now,
            DateEffective = pkiCert.ValidityStart,
            DateExpires = pkiCert.ValidityEnd,
            Kind = order.Kind,
            Format = order.Format,
            Keywords = order.Keywords,
            KeyId = keyId,
            IsCA = isCA,
            IsFinalCA = isCA ? isFinalCA : null,
            IsPendingApproval = order.IssuePendingApproval,
        };

        // The content is stored before the transaction so the entity carries its content info when
        // inserted.
        certEntity.SetContentInfo(await certificateStore.PutAsync(certEntity, pkiCert.EncodedValue));

        if (agreementSignatureSession != null)
        {
            // The agreement document is copied from the to-sign folder into the signed folder
            // under the certificate's id, and its digest is computed during the copy.
            using (Stream agreementInputStream = await BlobStorage.OpenReadAsync(BlobStorageFolders.AgreementsToSign, agreementSignatureSession.BlobId))
            {
                BlobInfo agreementBlob = await BlobStorage.PutAndComputeDigestAsync(BlobStorageFolders.AgreementsSigned, certEntity.Id, agreementInputStream);
                certEntity.SetAgreementInfo(agreementBlob);
            }

            certEntity.AgreementContentType = documentGeneratorProvider.GetDefaultDocumentGenerator().CertificateAgreementContentType;
            certEntity.AgreementToSignHash = agreementSignatureSession.ToSignHash;
            certEntity.AgreementSignature = agreementSignature;
        }

        // The certificate insert and the order claim share one transaction. For two concurrent
        // requests on one order, both insert, but only the first UPDATE matches the row with a
        // null CertificateId (n = 1) and commits. The other gets n = 0 and throws before Commit,
        // so disposing the transaction rolls back its insert.
        using (IDbContextTransaction transaction = await EntitiesRepository.BeginTransactionAsync())
        {
            EntitiesRepository.AddEntity(certEntity);
            addEvent(isCA ? EventTypes.CACertificateIssued : EventTypes.CertificateIssued, certEntity, isCA: isCA);
            await EntitiesRepository.SaveChangesAsync();

            int n = await EntitiesRepository.Context.Database
                .ExecuteSqlInterpolatedAsync($"""UPDATE "Orders" SET "CertificateId" = {certEntity.Id} WHERE "Id" = {order.Id} and "CertificateId" is null""");
            if (n == 0)
            {
                Logger.LogInformation(EventIds.CertificateDiscarded, $"A certificate was signed by CA {ca.Name} ({ca.Id}) but was not persisted because another certificate was first issued for the same order {order.Id}");
                throw new ApiException(ErrorCodes.OrderFulfilled, $"The order has already been fulfilled: {order.Id}");
            }

            transaction.Commit();
        }

        // The webhook notification is created after the commit and saved separately. It is
        // enqueued only once saved and is skipped when none was needed.
        Melsano.Amplia.Site.Entities.WebhookNotification? notification = await webhookService.CreatePendingNotificationIfNeededAsync(WebhookEventTypes.CertificateIssued, order);

        await EntitiesRepository.SaveChangesAsync();

        notification?.Enqueue(jobScheduler);

        return (certEntity, pkiCert);
    }

    #endregion
}
