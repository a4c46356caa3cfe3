using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.Configuration;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class OrderService : IOrderService
{
    /// <summary>
    /// Creates an order that is already approved, then stores its files, dossier and, when a seal
    /// certificate is configured, a signed validation agreement. Returns the issue keys and the
    /// three issue links built from them.
    /// </summary>
    public async Task<CreatePreApprovedOrderResponse> CreatePreApprovedOrderAsync<TParams>(CreatePreApprovedOrderRequest2<TParams> request)
        where TParams : CreatePreApprovedOrderParameters
    {
        // A null list is treated as empty, so later loops and checks need no null test.
        var holderFiles = request.HolderFiles ?? new();

        // Must run before the next line, which reads RequestSubscription with the null-forgiving
        // operator.
        requestContext.EnsureNormalSubscriptionSpecified();
        var ra = await this.registrationAuthorityRepository.SelectRequiredByIdAsync(business.RequestSubscription!.Value.NormalSubscriptionId);

        var certificateType = await certificateTypeService.GetAsync(request.CertificateType, ra.CertificationAuthorityId);

        HolderType? holderType;
        if (certificateType.DocumentsStepEnabled)
        {
            if (request.HolderType != null)
            {
                holderType = await holderTypeService.GetAsync(request.HolderType, ra.CertificationAuthorityId);
                ensureHolderTypeIsAllowed(certificateType, holderType);
            }
            else
            {
                // With a single allowed holder type the choice is implied; with several the caller
                // must pick one.
                if (certificateType.AllowedHolderTypes.Count == 1)
                {
                    holderType = certificateType.AllowedHolderTypes.First().HolderType;
                }
                else
                {
                    throw new ApiException(
                        ErrorCodes.HolderTypeIsEmpty,
                        $"The certificate type {request.CertificateType} allows multiple holder types and thus the holder type must be specified"
                    );
                }
            }
        }
        else
        {
            // When documents are disabled, any files or holder type are rejected, and a null
            // holder type skips the document checks below.
            if (holderFiles.Any())
            {
                throw new ApiException(
                    ErrorCodes.HolderFilesIsNotEmpty,
                    $"The certificate type {request.CertificateType} does not allow documents"
                );
            }
            if (request.HolderType != null)
            {
                throw new ApiException(
                    ErrorCodes.HolderTypeIsNotEmpty,
                    $"The certificate type {request.CertificateType} does not allow holder types"
                );
            }
            holderType = null;
        }

        Period validityPeriod;
        if (request.Validity != null)
        {
            validityPeriod = new Period(request.Validity);
            ensureValidityIsAllowed(certificateType, validityPeriod);
        }
        else
        {
            // With a single validity option it is used; with several the caller must pick one.
            if (certificateType.ValidityOptions.Count == 1)
            {
                validityPeriod = certificateType.ValidityOptions.First();
            }
            else
            {
                throw new ApiException(
                    ErrorCodes.ValidityIsEmpty,
                    $"The certificate type {request.CertificateType} allows multiple validity options thus the validity must be specified"
                );
            }
        }

        if (ra.CertificationAuthorityId != certificateType.CertificationAuthorityId)
        {
            throw new ApiException(
                ErrorCodes.CertificationAuthorityDiffers,
                $"Registration authority {ra.Id} and certificate type {certificateType.Id} has different certification authority id"
            );
        }

        if (holderType != null)
        {
            if (holderType.RequiredDocumentTypes.Count > 0 && holderFiles == null)
            {
                throw new ApiException(ErrorCodes.HolderFilesIsRequired, "HolderFiles is required");
            }
            validateBaseHolderFile(holderFiles.Select(hf => (hf.Type, hf.Subtype, hf.DocumentPart)), holderType);
            // Except yields distinct types, so a required type is listed once however often it is
            // missing.
            var missingHolderFiles = holderType.RequiredDocumentTypes.Except(holderFiles.Select(hf => hf.Type)).ToList();
            if (certificateType.BiometricsStepEnabled)
            {
                // Biometrics is demanded whenever the certificate type enables that step, even if
                // the holder type does not list it.
                if (holderFiles == null || holderFiles.Where(hf => hf.Type == HolderFileTypes.Biometrics.ToString()).Any() == false)
                {
                    missingHolderFiles.Add(HolderFileTypes.Biometrics.ToString());
                }
            }
            // Every missing type is reported in one error, e.g. "There are missing required holder
            // files: A,Biometrics".
            if (missingHolderFiles.Any())
            {
                throw new ApiException(
                    ErrorCodes.HolderFilesIsMissing,
                    "There are missing required holder files: " + string.Join(",", missingHolderFiles)
                );
            }
        }

        // create the order
        var order = certificateFormatServiceProvider
            .GetService(certificateType.Format)
            .CreatePreApprovedOrder(certificateType, request.Parameters, business);
        await initOrderAsync(order, request.Number, request.SaleNumber);
        order.IssueType = IssueTypes.PreApproved;
        order.Type = certificateType;
        order.HolderType = holderType;
        order.RegistrationAuthority = ra;
        order.ValidityPeriod = validityPeriod;
        order.ApprovalDate = timeProvider.Now;
        await this.fillContactsAsync(order, request.Contact, false);

        // this order is already approved, so set its status
        await this.SetStatusAsync(order, OrderStatus.Approved);

        await this.fillCustomerAccountAsync(order, request.CustomerAccountId);

        if (!string.IsNullOrEmpty(request.Csr))
        {
            // An invalid CSR throws here, before any holder file is copied or anything is added to
            // the context.
            await this.decodeAndSaveCsrAsync(order, request.Csr, request.CsrFileName, $"order {order.Number} pre-approved creation");
        }

        (string issueKey1, string issueKey2) = fillAndGetOrdersIssueKeys(order);

        // create the base holder files
        var orderHolderFiles = new List<HolderFile>();
        foreach (var hf in holderFiles)
        {
            // The new Id is both the database key and the blob name in the holder files folder.
            var orderHolderFile = new HolderFile
            {
                Id = Guid.NewGuid(),
                Holder = order.Holder,
                FileName = hf.File.Name,
                MimeType = hf.File.ContentType,
                Type = hf.Type,
                Subtype = hf.Subtype,
                DocumentPart = hf.DocumentPart,
                CreationDate = timeProvider.Now,
            };
            orderHolderFiles.Add(orderHolderFile);
            await blobStorage.CopyAsync(
                BlobStorageFolders.Uploads,
                hf.File.Id,
                BlobStorageFolders.HolderFiles,
                orderHolderFile.Id);
            await dbContext.HolderFiles.AddAsync(orderHolderFile);
        }

        // on Brazilian orders, flag whether the holder uploaded a CNH
        if (order is BrazilOrder brOrder)
        {
            // A file without a subtype is compared as the enum's default value.
            brOrder.CnhUploaded = holderFiles.Any(hf => hf.Subtype.GetValueOrDefault() == HolderFileSubtypes.CNH);
        }

        // generate the dossier, signed with seal if configured
        order.DossierStorageId = await this.generateDossierSignedWithSealCertificateIfConfiguredAsync(order, orderHolderFiles);

        // generate the signed validation agreement, if seal configured
        if (sealCertificateConfig.Value.Certificate != null)
        {
            // parse the seal certificate
            var certBytes = sealCertificateConfig.Value.Certificate!;
            var sealCert = PKCertificate.Decode(certBytes);

            // The same Guid names the temporary PDF and the signed copy, and becomes the order's
            // storage id.
            Guid validationAgreementStorageId = Guid.NewGuid();
            // The default culture applies only while the agreement is generated.
            using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
            using (
                var pdfStream = await blobStorage.OpenWriteAsync(
                    BlobStorageFolders.Temp,
                    validationAgreementStorageId
                )
            )
            {
                // create the validation agreement PDF file in temporary storage
                await documentGenerator.GenerateValidationAgreementAsync(order, pdfStream, sealCert);
            }

            byte[] finalContentBytes;
            // The write stream above must be disposed before this read, or the PDF read back may
            // be incomplete.
            using (var tempPdfStream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, validationAgreementStorageId))
            {
                finalContentBytes = signPdfWithSealCertificate(tempPdfStream, sealCert);
            }
            await blobStorage.PutAsync(BlobStorageFolders.SignedValidationAgreements, validationAgreementStorageId, finalContentBytes);

            order.SignedValidationAgreementStorageId = validationAgreementStorageId;
        }

        await dbContext.Orders.AddAsync(order);

        // notify the order's subject about the order creation
        Notification? notificationJobs = null;
        if (request.NotifySubject)
        {
            notificationJobs = createOrderNotification(order, NotificationTypes.Automatic, EventTypes.OrderCreated);
        }

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.ObjectCreation, order);

        // Notification jobs are enqueued only after this save, so a failed save sends no
        // notification.
        await this.UpdateAndSaveOrderAsync(order);

        notificationJobs?.Enqueue(jobScheduler);

        return new CreatePreApprovedOrderResponse
        {
            OrderNumber = order.Number,
            IssueKey1 = issueKey1,
            IssueKey2 = issueKey2,
            IssueLink = urlProvider.GetIssueLink(order),
            IssueLinkWithKey1 = urlProvider.GetIssueLink(order, issueKey1: issueKey1),
            IssueLinkWithKeys = urlProvider.GetIssueLink(order, issueKey1: issueKey1, issueKey2: issueKey2),
        };
    }
}
