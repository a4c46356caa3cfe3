/*
 * Handles the parts of the order workflow that reuse an earlier order, find similar past orders,
 * send video conference invites, run public certificate searches, hand out issue keys, validate
 * holder file types, and manage the order's CSR and issued certificate download. Most mutating
 * methods follow the same order of steps: check the order is editable, change the entity, record
 * an agent event, then persist with UpdateAndSaveOrderAsync. The CSR lives in blob storage under
 * the OrderCsrs folder, keyed by order.CsrStorageId. decodeAndSaveCsrAsync writes it as PEM, and
 * GetCsrFileAsync, GetCsrAsync and FillFromCsrAsync read it back after ensureOrderHasCsr confirms
 * the key exists. Configuration read through orderConfig switches public search, holder email
 * validation and issue key 1 on or off.
 */
using Order = Melsano.AmpliaRegNg.Site.Entities.Order;
using Melsano.Amplia.Client;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public partial class OrderService : IOrderService
    {
        /// <summary>
        /// Builds the base query for this order, then lets getLatestSimilarAsync apply
        /// getLatestSimilarQuery and take the first row; the response carries that order's number,
        /// or null when nothing matches.
        /// </summary>
        public async Task<GetLatestSimilarOrderResponse> GetLatestSimilarOrderAsync(Order order)
        {
            var query = getLatestSimilarOrderBaseInformationQuery(order);
            return await getLatestSimilarAsync(query, order);
        }

        /// <summary>
        /// Same as GetLatestSimilarOrderAsync, but the candidates are narrowed to orders whose
        /// holder documents can be reused.
        /// </summary>
        public async Task<GetLatestSimilarOrderResponse> GetLatestSimilarDocumentsOrderAsync(Order order)
        {
            var query = getLatestSimilarDocumentsOrderBaseQuery(order);
            return await getLatestSimilarAsync(query, order);
        }

        /// <summary>
        /// Starts from the base query, passing applySelfOrdersFilter through, and keeps only orders
        /// that finished the HolderDocuments validation step and whose holder type is accepted by
        /// the current order's certificate type.
        /// </summary>
        private IQueryable<Order> getLatestSimilarDocumentsOrderBaseQuery(Order order, bool applySelfOrdersFilter = true)
        {
            var query = getLatestSimilarOrderBaseInformationQuery(order, applySelfOrdersFilter);
            // CompletedValidationStepsFlags is a bitmask, so the step counts as done when its bit
            // is set, tested below with & and != 0.
            var holderDocumentsStepFlag = EnumFlags.ToFlag(OrderValidationSteps.HolderDocuments);
            // Materialized as a local list so that Contains in the query below can be translated
            // by EF Core into a SQL IN over these ids; orders with no holder type are excluded by
            // the HasValue test.
            var allowedHolderTypes = order.Type.AllowedHolderTypes.Select(aht => aht.HolderTypeId).ToList();
            return query.Where(o => (o.CompletedValidationStepsFlags & holderDocumentsStepFlag) != 0
                                    && o.HolderTypeId.HasValue
                                    && allowedHolderTypes.Contains(o.HolderTypeId.Value));
        }

        private async Task<GetLatestSimilarOrderResponse> getLatestSimilarAsync(IQueryable<Order> query, Order order)
        {
            // FirstOrDefaultAsync yields null when no row matches, and the null-conditional below
            // turns that into a null number instead of an exception.
            var latestSimilarOrder = await getLatestSimilarQuery(query, order).FirstOrDefaultAsync();
            return new GetLatestSimilarOrderResponse
            {
                LatestSimilarOrderNumber = latestSimilarOrder?.Number
            };
        }

        /// <summary>
        /// Copies holder data, customer account and contacts from reusedOrder into order, links the
        /// two through ReusedOrderId, and saves.
        /// </summary>
        public async Task ReuseOrderAsync(Order order, Order reusedOrder)
        {
            // Runs before any field is touched, so if it throws, the order is left unchanged.
            EnsureOrderDataIsEditable(order);

            var holder = order.Holder;
            var reusedholder = reusedOrder.Holder;
            // The copying of holder fields is delegated to the service for the order's certificate
            // format, so which fields are reused depends on that format.
            certificateFormatServiceProvider.GetService(order.CertificateFormat).ReuseHolderParameters(holder, reusedholder);
            order.CustomerAccountId = reusedOrder.CustomerAccountId;
            await fillContactsAsync(order, new ContactData
            {
                EmailAddress = orderConfig.Value.HolderEmailValidationEnabled ? order.Holder.EmailAddress : reusedholder.EmailAddress,
                AlternativeEmailAddress = reusedholder.AlternativeEmailAddress,
                Phone = reusedholder.Phone,
                AlternativePhone = reusedholder.AlternativePhone,
            }, false);
            holder.IsPristine = false;
            holder.UpdateDate = timeProvider.Now;
            order.ReusedOrderId = reusedOrder.Id;
            await UpdateAndSaveOrderAsync(order);
        }

        /// <summary>
        /// Wraps ReuseOrderAsync so that three known mismatch errors come back as a Failure value
        /// in the response rather than as exceptions. On success, Failure is left null.
        /// </summary>
        public async Task<ReuseOrderFailableResponse> ReuseOrderFailableAsync(Order order, Order reusedOrder)
        {
            try
            {
                await ReuseOrderAsync(order, reusedOrder);
                return new ReuseOrderFailableResponse();
            }
            catch (ApiException e)
            {
                // Any error code outside these three maps to null and is rethrown unchanged below.
                ReuseOrderFailures? failure = e.ErrorCode switch
                {
                    ErrorCodes.HolderTypeMismatch => ReuseOrderFailures.HolderTypeMismatch,
                    ErrorCodes.CertificateTypeKeySizeMismatch => ReuseOrderFailures.CertificateTypeKeySizeMismatch,
                    ErrorCodes.CannotReuseOrderHolderTypeNotAllowed => ReuseOrderFailures.HolderTypeNotAccepted,
                    _ => null
                };

                if (failure == null)
                {
                    // A bare throw keeps the original stack trace of the ApiException.
                    throw;
                }

                return new ReuseOrderFailableResponse
                {
                    Failure = failure
                };
            }
        }

        /// <summary>
        /// Requires an editable order with an active video conference, creates the invite
        /// notification, saves, and only then enqueues the notification job.
        /// </summary>
        public async Task SendVideoConferenceEmailInviteAsync(Order order)
        {
            EnsureOrderDataIsEditable(order);
            if (!order.ActiveVideoConferenceId.HasValue)
            {
                throw new ApiException(ErrorCodes.OrderDoesNotHaveActiveVideoConference, $"Order {order.Id} does not have a video conference");
            }

            Notification notification = createOrderNotification(order, NotificationTypes.VideoConferenceEmailInvite, EventTypes.VideoConferenceEmailInviteCreated);
            await UpdateAndSaveOrderAsync(order);
            // Enqueueing comes after the save, so if saving throws, no invite job is scheduled.
            notification.Enqueue(jobScheduler);
        }

        /// <summary>
        /// Guarded by the PublicSearchEnabled setting; each order the repository finds for the
        /// given CPF and birth date is mapped to a certificate search item.
        /// </summary>
        public async Task<PublicCertificateSearchResponse> PublicCertificateSearchBrazilAsync(PublicCertificateSearchBrazilRequest searchParams)
        {
            ensurePublicSearchEnabled();

            return new PublicCertificateSearchResponse
            {
                Certificates = (await orderRepository.SelectBrazilOrdersWithCertificateAsync(searchParams.Cpf, searchParams.BirthDate))
                .ConvertAll(o => mc.ToCertificateSearchItem(o))
            };
        }

        /// <summary>
        /// Paraguayan variant of the public search, matching on identification type and
        /// identification instead of CPF and birth date.
        /// </summary>
        public async Task<PublicCertificateSearchResponse> PublicCertificateSearchParaguayAsync(PublicCertificateSearchParaguayRequest searchParams)
        {
            ensurePublicSearchEnabled();

            return new PublicCertificateSearchResponse
            {
                Certificates = (await orderRepository.SelectParaguayOrdersWithCertificateAsync(searchParams.IdentificationType, searchParams.Identification))
                .ConvertAll(o => mc.ToCertificateSearchItem(o))
            };
        }

        private void ensurePublicSearchEnabled()
        {
            // When the setting is off, both public searches fail with
            // PublicCertificateSearchDisabled before touching the repository.
            if (!orderConfig.Value.PublicSearchEnabled)
            {
                throw new ApiException(ErrorCodes.PublicCertificateSearchDisabled, "Public order search is disabled");
            }
        }

        private void ensureHolderTypeIsAllowed(CertificateType certificateType, HolderType holderType)
        {
            if (!certificateType.AllowsHolderType(holderType))
            {
                throw new ApiException(ErrorCodes.CertificateTypeDoesNotAllowHolderType,
                    $"Certificate type '{certificateType.Name}' ({certificateType.Id}) does not allow holder type '{holderType.Name}' ({holderType.Id})");
            }
        }

        private void ensureValidityIsAllowed(CertificateType certificateType, Period validity)
        {
            // The requested validity must be one of the certificate type's listed options;
            // anything else is rejected with CertificateTypeDoesNotAllowThisValidity.
            if (!certificateType.ValidityOptions.Contains(validity))
            {
                throw new ApiException(ErrorCodes.CertificateTypeDoesNotAllowThisValidity,
                    $"Certificate type {certificateType.Name} ({certificateType.Id}) does not support validity {validity}"
                );
            }
        }

        private void ensureOrderHasCsr(Order order)
        {
            // A null CsrStorageId means no CSR is stored, so callers that pass this check can
            // safely read CsrStorageId.Value.
            if (order.CsrStorageId == null)
            {
                throw new ApiException(ErrorCodes.OrderDoesNotHaveCsr, "Order " + order.Number + " does not have a CSR");
            }
        }

        /// <summary>
        /// Generates issue keys, stores them on the order protected through dataProtectionProvider,
        /// and returns the plain values. Key 1 is generated only when order.UsesIssueKey1 allows it
        /// under the DisableIssueKey1 setting and is otherwise returned as null; key 2 is always
        /// generated.
        /// </summary>
        private (string, string) fillAndGetOrdersIssueKeys(Order order)
        {
            var issueKey1 = order.UsesIssueKey1(orderConfig.Value.DisableIssueKey1) ? issueKeyGenerator.Generate() : null;
            if (issueKey1 != null)
            {
                order.SetIssueKey1(dataProtectionProvider, issueKey1);
            }

            var issueKey2 = issueKeyGenerator.Generate();
            order.SetIssueKey2(dataProtectionProvider, issueKey2);
            return (issueKey1, issueKey2);
        }

        /// <summary>
        /// Only orders issued without review have pre-approved keys. The stored keys are
        /// unprotected and returned with three issue links: one without keys, one with key 1, and
        /// one with both keys.
        /// </summary>
        public PreApprovedOrderResponse GetPreApprovedOrder(Order order)
        {
            if (order.IssueType != IssueTypes.IssueWithoutReview)
            {
                throw new ApiException(ErrorCodes.OrderIsNotPreApproved, $"Order {order.Id} is not pre approved");
            }

            // When DisableIssueKey1 is set globally, key 1 is reported as null even if the order
            // has one stored, and the key 1 link is built with a null key.
            string issueKey1 = orderConfig.Value.DisableIssueKey1 ? null : order.GetIssueKey1(dataProtectionProvider);
            string issueKey2 = order.GetIssueKey2(dataProtectionProvider);

            return new PreApprovedOrderResponse
            {
                OrderNumber = order.Number,
                IssueKey1 = issueKey1,
                IssueKey2 = issueKey2,
                IssueLink = urlProvider.GetIssueLink(order),
                IssueLinkWithKey1 = urlProvider.GetIssueLink(order, issueKey1),
                IssueLinkWithKeys = urlProvider.GetIssueLink(order, issueKey1, issueKey2)
            };
        }

        /// <summary>
        /// Each file type must pass the global type check and appear in either the holder type's
        /// required or its optional document types; subtype and document part rules are checked
        /// afterwards.
        /// </summary>
        private void validateBaseHolderFile(IEnumerable<(string Type, HolderFileSubtypes? Subtype, DocumentParts? DocumentPart)> types, HolderType holderType)
        {
            var typesOnly = types.Select(t => t.Type);
            holderFileTypeService.CheckHolderFileTypesValid(typesOnly);

            if (typesOnly.Any(t => !holderType.RequiredDocumentTypes.Contains(t) && !holderType.OptionalDocumentTypes.Contains(t)))
            {
                throw new ApiException(ErrorCodes.CannotAddHolderFileDueToHolderTypeMismatch, $"Some of the added documents cannot be added because holder type {holderType.Id} does not accepts it's type");
            }

            validateHolderFileSubtypesAndDocumentParts(types);
        }

        /// <summary>
        /// A tuple without a subtype is skipped entirely, so its document part is not checked. With
        /// a subtype, the file type must support subtypes and include this one, a document part
        /// must be given, and the subtype must allow that part. For example, a valid subtype with a
        /// null part fails with RequiredDocumentParts.
        /// </summary>
        private void validateHolderFileSubtypesAndDocumentParts(IEnumerable<(string Type, HolderFileSubtypes? Subtype, DocumentParts? DocumentPart)> types)
        {
            foreach (var t in types)
            {
                if (t.Subtype == null)
                {
                    continue;
                }

                var allowedFileTypeSubtypes = flavourService.GetAllowedSubtypes(t.Type);
                if (allowedFileTypeSubtypes == null)
                {
                    throw new ApiException(ErrorCodes.CannotAddHolderFileDueToFlavourMismatch, " File type " + t.Type + " does not support subtypes");
                }

                if (!allowedFileTypeSubtypes.Contains(t.Subtype.Value))
                {
                    throw new ApiException(ErrorCodes.CannotAddHolderFileDueToFlavourMismatch, $" File type {t.Type} does not support subtype {t.Subtype.Value}");
                }

                if (t.DocumentPart == null)
                {
                    throw new ApiException(ErrorCodes.RequiredDocumentParts, $"Document part is required when subtype {t.Subtype.Value} is provided");
                }

                var allowedSubtypeDocumentParts = flavourService.GetAllowedDocumentParts(t.Subtype.Value);
                if (allowedSubtypeDocumentParts == null)
                {
                    throw new ApiException(ErrorCodes.CannotAddHolderFileDueToFlavourMismatch, $"Subtype {t.Subtype.Value} does not support document part");
                }

                if (!allowedSubtypeDocumentParts.Contains(t.DocumentPart.Value))
                {
                    throw new ApiException(ErrorCodes.DocumentPartsNotAllowedForSubtype, $"Document part {t.DocumentPart.Value} is not allowed for subtype {t.Subtype.Value}");
                }
            }
        }

        /// <summary>
        /// Returns a Failure instead of throwing for three expected cases: a certificate already
        /// issued, an undecodable CSR, and a key size mismatch. Other errors propagate. The CSR is
        /// marked as pre-uploaded.
        /// </summary>
        public async Task<UploadCsrResponse> UploadCsrAsync(Order order, UploadCsrRequest request)
        {
            EnsureOrderDataIsEditable(order);
            if (order.AmpliaCertificateId != null)
            {
                return new UploadCsrResponse { Failure = UploadCsrFailures.CertificateAlreadyIssued };
            }

            Csr csrObj;
            try
            {
                csrObj = await decodeAndSaveCsrAsync(order, request.Csr, request.CsrFileName, "given by agent for order " + order.Number, true);
            }
            catch (ApiException e) when (e.ErrorCode == ErrorCodes.InvalidCsr)
            {
                return new UploadCsrResponse { Failure = UploadCsrFailures.BadCsr };
            }
            catch (BadCsrSizeApiException e)
            {
                return new UploadCsrResponse { Failure = UploadCsrFailures.KeySizeMismatch, BadKeySizeInfo = e.ToModel() };
            }

            // The event is recorded and the order saved only after the CSR has been decoded and
            // written to blob storage.
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderCsrUploadedByAgent, order);
            await UpdateAndSaveOrderAsync(order);
            return new UploadCsrResponse { Csr = mc.ToModel(csrObj) };
        }

        /// <summary>
        /// Returns the stored CSR stream, a file name and the text/plain content type; the stream
        /// is opened here and not disposed, so the caller must dispose it.
        /// </summary>
        public async Task<(Stream, string, string)> GetCsrFileAsync(Order order)
        {
            ensureOrderHasCsr(order);
            var csr = await blobStorage.OpenReadAsync(BlobStorageFolders.OrderCsrs, order.CsrStorageId.Value);
            // Uses the file name given at upload when it was kept, otherwise the configured
            // default CSR file name.
            string csrFile = !string.IsNullOrEmpty(order.CsrFileName) ? order.CsrFileName : fileNames.Value.Csr;
            return (csr, csrFile, "text/plain");
        }

        public async Task<Csr> GetCsrAsync(Order order)
        {
            ensureOrderHasCsr(order);
            var csrEncoded = await blobStorage.GetAsync(BlobStorageFolders.OrderCsrs, order.CsrStorageId.Value);
            // The blob holds the PEM text written by decodeAndSaveCsrAsync, so it is decoded back
            // into a Csr object here.
            return Csr.Decode(csrEncoded);
        }

        /// <summary>
        /// Only certificate formats whose service reports CanFillFromCsr may do this. The stored
        /// CSR, which must exist, fills the order, and the holder is then marked as no longer
        /// pristine.
        /// </summary>
        public async Task FillFromCsrAsync(Order order)
        {
            EnsureOrderDataIsEditable(order);
            var certificateFormatService = certificateFormatServiceProvider.GetService(order.CertificateFormat);
            if (!certificateFormatService.CanFillFromCsr)
            {
                throw new ApiException(ErrorCodes.CannotFillFromCsrDueToIncompatibleOrderType, $"Orders of type {order.TypeId} cannot be filled from CSR");
            }
            var csrObj = await GetCsrAsync(order);
            certificateFormatService.FillFromCsr(order, csrObj);
            order.Holder.IsPristine = false;
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderFilledFromCsr, order);
            await UpdateAndSaveOrderAsync(order);
        }

        /// <summary>
        /// Decodes the submitted CSR, checks its key size against the order type, then stores it
        /// under a new blob id and records the file name and pre-upload flag on the order.
        /// </summary>
        private async Task<Csr> decodeAndSaveCsrAsync(Order order, string csr, string fileName, string context, bool isPreUpload = false)
        {
            Csr csrObj;
            try
            {
                csrObj = Csr.Decode(csr);
            }
            catch (Exception ex)
            {
                // The raw input is kept in CsrDecodeFailures under a fresh id and logged with that
                // id. If storing it fails, the bare catch logs without the id, so the storage
                // error never replaces the decode error.
                try
                {
                    var blobId = Guid.NewGuid();
                    await blobStorage.PutAsync(BlobStorageFolders.CsrDecodeFailures, blobId, System.Text.Encoding.UTF8.GetBytes(csr));
                    logger.LogWarning(EventIds.CsrDecodeFailed, ex, "CSR decode failed ({Context}), saved as {BlobId}", context, blobId);
                }
                catch
                {
                    logger.LogWarning(EventIds.CsrDecodeFailed, ex, "CSR decode failed ({Context})", context);
                }

                throw new ApiException(ErrorCodes.InvalidCsr, "Invalid CSR: " + ex.Message, ex);
            }

            // The public key size must equal the order type's key size exactly; for example, a
            // 4096-bit key on a 2048-bit type throws BadCsrSizeApiException(2048, 4096).
            if (csrObj.SubjectPublicKey.KeySize != order.Type.KeySize)
            {
                throw new BadCsrSizeApiException(order.Type.KeySize, csrObj.SubjectPublicKey.KeySize);
            }

            order.CsrStorageId = Guid.NewGuid();
            // A null name gives null?.Length, and null <= max is false, so null is stored; a name
            // longer than CsrFileNameMaxLength is also dropped rather than truncated.
            order.CsrFileName = fileName?.Length <= Order.CsrFileNameMaxLength ? fileName : null;
            order.CsrPreUploaded = isPreUpload;
            await blobStorage.PutAsync(BlobStorageFolders.OrderCsrs, order.CsrStorageId.Value,
                System.Text.Encoding.ASCII.GetBytes(csrObj.GetPemEncoded()));
            return csrObj;
        }

        /// <summary>
        /// Requires an issued certificate, since AmpliaCertificateId.Value throws when it is null.
        /// The certificate is fetched and decoded, then returned as bytes, a file name and a
        /// content type chosen by downloadOption.
        /// </summary>
        public async Task<(byte[], string, string)> PublicDownloadCertificateAsync(Order order, CertificateDownloadOptions downloadOption)
        {
            var certificate = await ampliaService.GetCertificateAsync(order.AmpliaCertificateId.Value, true);
            var cert = PKCertificate.Decode(certificate.Content);
            switch (downloadOption)
            {
                // B64 and Pem produce the same PEM text and differ only in extension (.crt versus
                // .pem) and content type; Der returns the raw encoded bytes as .cer.
                case CertificateDownloadOptions.B64:
                    var base64Cert = PkiUtil.EncodePem(PemObjects.PKCertificate, cert.EncodedValue);
                    return (System.Text.Encoding.ASCII.GetBytes(base64Cert), $"{getCertificateFileName(order)}.crt", "application/pkix-cert");
                case CertificateDownloadOptions.Der:
                    return (cert.EncodedValue, $"{getCertificateFileName(order)}.cer", "application/pkix-cert");

                case CertificateDownloadOptions.Pem:
                    var pemCert = PkiUtil.EncodePem(PemObjects.PKCertificate, cert.EncodedValue);
                    return (System.Text.Encoding.ASCII.GetBytes(pemCert), $"{getCertificateFileName(order)}.pem", "text/plain");

                default:
                    throw new NotSupportedException($"Download option {downloadOption} is not supported");
            }
        }

        private string getCertificateFileName(Order order)
        {
            // Builds "Name (Identifier)" and sanitizes it; for holder "Ana" with identifier "123"
            // this gives "Ana (123)", and the caller appends the extension.
            return Util.SanitizeFileName($"{order.Holder.Name} ({order.Holder.Identifier})");
        }

        /// <summary>
        /// Refuses once a certificate is issued; otherwise clears the storage id, the file name and
        /// the pre-upload flag, so ensureOrderHasCsr will then reject CSR reads.
        /// </summary>
        public async Task DeleteCsrAsync(Order order)
        {
            EnsureOrderDataIsEditable(order);
            if (order.AmpliaCertificateId != null)
            {
                throw new ApiException(ErrorCodes.CannotDeleteCsrIfCertificateIssued, "Cannot delete CSR when order certificate is already issued");
            }
            order.CsrFileName = null;
            order.CsrStorageId = null;
            order.CsrPreUploaded = false;
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderCsrDeletedByAgent, order);
            await UpdateAndSaveOrderAsync(order);
        }
    }
}
