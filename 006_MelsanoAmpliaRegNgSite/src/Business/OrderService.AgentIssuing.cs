/*
 * Runs certificate issuance for orders: a three-step agent flow, a completion step shared by agent
 * and non-agent callers, and the preparation of online issuance. Each agent step re-runs the same
 * eligibility guard and returns a session state from apiSessionProvider that is meant for the
 * following step. Completion checks the agreement signature against the CSR's public key, creates
 * an order and issues the certificate on Amplia, copies the agreement to permanent storage, and
 * records device details. The Order entity is the shared state: methods mutate it and persist it
 * through UpdateAndSaveOrderAsync, and notifications are enqueued only after that save.
 */
using Order = Melsano.AmpliaRegNg.Site.Entities.Order;
using Grant.Id.Api.Users;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Ascertia;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Client;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.Pki;
using Melsano.RestClient;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;
using OrderStatus = Melsano.AmpliaRegNg.Api.OrderStatus;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public partial class OrderService : IOrderService
    {
        /// <summary>
        /// Guard shared by the three agent steps. It throws the ApiException built by
        /// CheckOrderCanCurrentlyBeIssuedByAgents. Even when that check passes, it still throws
        /// RENEWAL_WITHOUT_AGREEMENT unless the Agreement validation step is among the order's
        /// completed steps.
        /// </summary>
        private void validateBaseIssuingByAgent(Order order)
        {
            if (!CheckOrderCanCurrentlyBeIssuedByAgents(order, out var ex))
                throw ex;

            if (!order.CompletedValidationSteps.Contains(OrderValidationSteps.Agreement))
                throw new Classes.ApiException(ErrorCodes.RENEWAL_WITHOUT_AGREEMENT, "It is necessary to complete agreement step to start certificate issuance");
        }

        /// <summary>
        /// First agent step. It records a preparation event, makes sure the order has a second
        /// issue key, saves the order, queues the awaiting-confirmation notification and returns a
        /// state for the prepare step.
        /// </summary>
        public async Task<AgentPrePrepareCertificateIssuingResponse> PrePrepareCertificateIssuingByAgentAsync(Order order)
        {
            validateBaseIssuingByAgent(order);

            // The notification is built here but enqueued only after UpdateAndSaveOrderAsync
            // returns, so if the save throws, nothing is queued.
            var notification = createOrderNotification(order, NotificationTypes.CertificateAwaitingConfirmation, EventTypes.IssueWaitingHolder);

            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.CertificatePresentialIssuancePreparation, order);

            // The key is generated only when none is stored yet. Repeating this step keeps the
            // existing protected key instead of replacing it.
            if (string.IsNullOrEmpty(order.ProtectedIssueKey2))
                order.SetIssueKey2(dataProtectionProvider, issueKeyGenerator.Generate());

            await UpdateAndSaveOrderAsync(order);

            notification.Enqueue(jobScheduler);

            // Only Item2 of the session tuple, the state, is returned to the caller.
            var session = apiSessionProvider.CreateAgentPrepareCertificateIssuingSession(order.Number);

            return new AgentPrePrepareCertificateIssuingResponse
            {
                State = session.Item2,
            };
        }

        /// <summary>
        /// Second agent step. It authenticates the holder's issue keys, rejects holders that need
        /// presential validation, checks and stores the start validity date, and returns a state
        /// for the start step.
        /// </summary>
        public async Task<AgentPrepareCertificateIssuingResponse> PrepareCertificateIssuingByAgentAsync(
            Order order,
            AgentPrepareCertificateIssuingRequest request)
        {
            validateBaseIssuingByAgent(order);

            // IssueKey1 is required unless DisableIssueKey1 is set. The error is collected as a
            // model error and checked by EnsureValidModel before any authentication attempt is
            // made.
            if (!orderConfig.Value.DisableIssueKey1 && string.IsNullOrEmpty(request.IssueKey1))
                business.AddModelError("IssueKey1", "IssueKey1 is required");

            business.EnsureValidModel();

            var authenticationResult = await validateAuthenticateOrderAndUpdateLockAsync(order, request.IssueKey1, request.IssueKey2);

            // Key failures are returned in the response rather than thrown. Only the
            // too-many-attempts case carries LockState; every other authentication failure is
            // reported as WrongKeys.
            if (!authenticationResult.Success)
            {
                if (authenticationResult.Failure == SubjectAuthenticationFailures.TooManyAttempts)
                {
                    return new AgentPrepareCertificateIssuingResponse
                    {
                        Failure = AgentPrepareCertificateIssuingFailures.AuthenticationFailed,
                        LockState = authenticationResult.LockState,
                    };
                }   

                return new AgentPrepareCertificateIssuingResponse { Failure = AgentPrepareCertificateIssuingFailures.WrongKeys };
            }

            // A holder that needs presential validation cannot continue through this agent flow,
            // and the caller receives ValidationRequired.
            var requiresPresential = await queryHolderRequiresPresentialValidationAsync(order);
            if (requiresPresential)
            {
                logger.LogDebug($"Certificate issue preparation by agent failed because the holder of order {order.Number} requires presential validation (issue type: {order.IssueType})");
                return new AgentPrepareCertificateIssuingResponse { Failure = AgentPrepareCertificateIssuingFailures.ValidationRequired };
            }

            // For an order that is not yet approved, completion uses MaxConfirmationDate as the
            // certificate's validity start. That is why the date is mandatory here.
            if (order.Status != OrderStatus.Approved)
            {
                if (!request.StartValidityDate.HasValue)
                    throw new Classes.ApiException(ErrorCodes.REQUIRED_FIELD, "Validity date is required");
            }

            var shouldUpdateOrder = false;
            if (request.StartValidityDate.HasValue)
            {
                // Example with MaxConfirmationDeadline 30 days, MinConfirmationDeadline 2 days and
                // tolerance 1 hour, at now = day 0 10:00. Dates after day 30 10:00 are rejected.
                // Day 2 09:00 passes, because adding 1 hour reaches the minimum, but day 2 08:59
                // is rejected.
                var maxDate = timeProvider.Now.Add(orderConfig.Value.MaxConfirmationDeadline);
                if (request.StartValidityDate > maxDate)
                    throw new Classes.ApiException(ErrorCodes.WRONG_DATE_MIN_MAX, $"Validity date cannot be higher than {maxDate}, received: {request.StartValidityDate}");

                var minDate = timeProvider.Now.Add(orderConfig.Value.MinConfirmationDeadline);
                if (request.StartValidityDate + orderConfig.Value.MinConfirmationDeadlineTolerance < minDate)
                    throw new Classes.ApiException(ErrorCodes.WRONG_DATE_MIN_MAX, $"Validity date cannot be less than {minDate}, received: {request.StartValidityDate}");

                // The order is saved only when a date was supplied. An approved order prepared
                // without a date is left unchanged.
                order.MaxConfirmationDate = request.StartValidityDate;
                shouldUpdateOrder = true;
            }

            if (shouldUpdateOrder)
                await UpdateAndSaveOrderAsync(order);

            var session = apiSessionProvider.CreateAgentStartCertificateIssuingSession(order.Number);

            return new AgentPrepareCertificateIssuingResponse
            {
                State = session.Item2,
            };
        }

        /// <summary>
        /// Third agent step. After the shared guard, it delegates to startCertificateIssuingAsync
        /// and then saves the order, whatever that call changed.
        /// </summary>
        public async Task<StartCertificateIssuingResponse> StartCertificateIssuingByAgentAsync(
            Order order,
            AgentStartCertificateIssuingRequest request)
        {
            validateBaseIssuingByAgent(order);

            var response = await startCertificateIssuingAsync(order, request);

            await UpdateAndSaveOrderAsync(order);

            return response;
        }

        /// <summary>
        /// Checks, in this order, that no Amplia certificate exists yet, that the order is approved
        /// or its type allows issuance before approval, that the key media is a crypto device, and
        /// that the status is one of four. The first failing check sets ex and returns false; on
        /// success ex is null.
        /// </summary>
        public bool CheckOrderCanCurrentlyBeIssuedByAgents(Order order, out Classes.ApiException ex)
        {
            if (order.AmpliaCertificateId != null)
            {
                ex = new Classes.ApiException(ErrorCodes.ORDER_CERTIFICATE_ALREADY_ISSUED, $"The certificate for order {order.Number} has already been issued");
                return false;
            }

            // Passing this check does not yet permit an unapproved order. The status switch below
            // still limits it to PreApproved, PresentialHandlingCompleted or RenewalAwaitingIssue.
            if (order.Status != OrderStatus.Approved && !order.Type.CanIssueByAgentBeforeApproval)
            {
                ex = new Classes.ApiException(ErrorCodes.BAD_ORDER_TYPE, $"Orders of type {order.Type.Name} ({order.Type.Id}) cannot be issued by agents");
                return false;
            }

            if (order.Type.KeyMediaType != KeyMediaTypes.CryptoDevice)
            {
                ex = new Classes.ApiException(ErrorCodes.BAD_ORDER_TYPE, $"Order {order.Id} cannot be issued by agent because it's not crypto device");
                return false;
            }

            switch (order.Status)
            {
                case OrderStatus.PreApproved:
                case OrderStatus.PresentialHandlingCompleted:
                case OrderStatus.Approved:
                case OrderStatus.RenewalAwaitingIssue:
                    ex = null;
                    return true;

                default:
                    ex = new Classes.ApiException(ErrorCodes.WRONG_ORDER_STATE, $"Wrong certificate issuing moment (order status: {order.Status})");
                    return false;
            }
        }

        /// <summary>
        /// Completes issuance for either path. byAgent selects the agent eligibility check;
        /// otherwise the order must be in a waiting-issue status. It returns certificate content,
        /// validity, label and a state for downloading the certificate.
        /// </summary>
        public async Task<CompleteCertificateIssuingResponse> CompleteCertificateIssuingAsync(Order order, CompleteCertificateIssuingRequest request, IssuingSession session, bool byAgent)
        {
            if (byAgent)
            {
                if (!CheckOrderCanCurrentlyBeIssuedByAgents(order, out var ex))
                    throw ex;
            }
            else
            {
                ensureWaitingIssueOrderStatus(order);
            }

            ValidateLivenessSucceededOrBypassed(order);

            await ensurePepHolderIssuedPresentiallyAsync(order);

            // A signature is mandatory only when the order type requires one. When one is
            // supplied, it is always verified, whatever the type says.
            if (request.Signature == null && order.Type.RequiresAgreementSignature)
                business.AddModelError("Signature", "The signature is required");

            business.EnsureValidModel();

            // The signature is checked against the CSR's public key over session.ToSignHash before
            // anything is created on Amplia, so a bad signature stops the flow before issuance.
            var csr = Melsano.Pki.Csr.Decode(session.Csr);
            var pubKey = csr.SubjectPublicKey;

            if (request.Signature != null && !pubKey.VerifyHash(Constants.AgreementSignatureDigestAlgorithm, session.ToSignHash, request.Signature))
                throw new Classes.ApiException(ErrorCodes.BAD_SIGNATURE, "The given signature is not valid");

            // client info 
            order.MachineName = request.MachineName;
            order.MachineUserName = request.MachineUserName;

            // An approved order is issued immediately, with validity starting now. Any other order
            // is issued pending approval, with validity starting at MaxConfirmationDate, which
            // must be set at this point.
            var certificate = await issueOnAmpliaAsync(
                order,
                session.Csr,
                issuePendingApproval: !order.IsApproved,
                order.IsApproved ? timeProvider.Now : order.MaxConfirmationDate.Value,
                session.AdssUserId,
                session.AdssKeyId);

            await copyAgreementToPermanentStorageAsync(order, session.PendingAgreementId);

            // After issuance, the same signature is checked a second time, against the RSA key of
            // the issued certificate, and then stored.
            if (request.Signature != null)
                await verifyAgreementSignatureAndStoreAsync(order, certificate.content, session.ToSignHash, request.Signature);

            var notification = createOrderNotification(order, NotificationTypes.CertificateIssued, EventTypes.CertificateIssued);

            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.CertificatePresentialIssuance, order);

            // Device details come from the issuing session. CryptoDeviceProvider is read with
            // .Value, so the session must hold a provider for crypto-device orders.
            if (order.KeyMediaType == KeyMediaTypes.CryptoDevice)
            {
                order.CryptoDeviceProvider = session.CryptoDeviceProvider.Value;
                
                // on details, get less 100 chars
                order.CryptoDeviceSerialNumber = session.CryptoDeviceSerialNumber.Crop(Order.CryptoDeviceSerialNumberMaxLength);
                order.CryptoDeviceManufacturer = session.CryptoDeviceManufacturer;
                order.CryptoDeviceModel = session.CryptoDeviceModel;
            }

            // Only an approved order moves to Issued here. A certificate issued pending approval
            // leaves the order status as it is.
            if (order.IsApproved)
                await SetStatusAsync(order, OrderStatus.Issued);

            return await finishCertificateIssuingAsync(order, certificate, notification);
        }

        /// <summary>
        /// Builds the response, including a download-session state, then saves the order and only
        /// afterwards enqueues the notification. If the save fails, no notification is sent.
        /// </summary>
        private async Task<CompleteCertificateIssuingResponse> finishCertificateIssuingAsync(Order order, (byte[] content, DateTimeOffset validityStart, DateTimeOffset validityEnd, string label) certificate, Entities.Notification notification)
        {
            var session = apiSessionProvider.CreateDownloadCertificateSession(order.Number);

            var response = new CompleteCertificateIssuingResponse
            {
                AuthorityName = order.RegistrationAuthority?.Name,
                CertificateValidityEnd = certificate.validityEnd,
                CertificateValidityStart = certificate.validityStart,
                CertificateContent = certificate.content,
                CertificateLabel = certificate.label,
                State = session.Item2,
            };

            await UpdateAndSaveOrderAsync(order);

            notification.Enqueue(jobScheduler);

            return response;
        }

        /// <summary>
        /// Makes two Amplia calls, creating an order and then issuing the certificate for the CSR.
        /// The validity end is validityStart plus the order's ValidityPeriod. Policy fields are
        /// trimmed and certificate parameters come from the service for the order's format. The
        /// returned label is the subject's given name and surname joined by a space.
        /// </summary>
        private async Task<(byte[] content, DateTimeOffset validityStart, DateTimeOffset validityEnd, string label)> issueOnAmpliaAsync(
            Order order,
            string csr,
            bool issuePendingApproval,
            DateTimeOffset validityStart,
            string adssUserId = null,
            string adssKeyId = null)
        {
            var createOrderRequest = new CreateOrderRequest2()
            {
                ValidityStart = validityStart,
                ValidityEnd = validityStart.AddPeriod(order.ValidityPeriod),
                Policies = order.Type.Policies?.ConvertAll(p => new CertificatePolicyModel
                {
                    Oid = p.Oid?.Trim(),
                    StatementUrl = p.StatementUrl?.Trim(),
                    UserNotices = p.UserNotices?.ConvertAll(a => a.Trim()),
                }),
                Parameters = await certificateFormatServiceProvider.GetService(order.CertificateFormat).GetOrderCertificateParametersAsync(order),
                CAId = ampliaHelperService.GetAmpliaCaId(order.RegistrationAuthority.CertificationAuthority),
                Kind = CertificateKinds.CertificateApi,
                IssuePendingApproval = issuePendingApproval,
                SerialNumber = order.SerialNumber?.Trim(),
                DigestAlgorithm = order.Type.DigestAlgorithm
            };

            var ampliaOrder = await ampliaService.CreateOrderAsync(createOrderRequest);

            var certificate = await ampliaService.IssueCertificateAsync(ampliaOrder.Id, csr, mapKeyMedia(order.KeyMediaType));
            order.IssueDate = timeProvider.Now;
            order.IssuerIpAddress = requestContext.GetIpAddress();

            // Only ActiveDirectory key media imports the certificate and its CA chain into ADSS.
            // Other media never read adssUserId or adssKeyId, so those may stay null.
            if (order.KeyMediaType == KeyMediaTypes.ActiveDirectory)
            {
                var ca = await ampliaService.GetCAAsync(certificate.CAId);
                var chain = await ampliaService.GetCACertificateChainFileAsync(ca);

                await adssService.ImportCertificateAsync(adssUserId, adssKeyId, certificate.Content, chain);
            }

            // These fields are set after any ADSS import. If the import throws,
            // AmpliaCertificateId stays unset, even though IssueDate and IssuerIpAddress were
            // already assigned in memory.
            order.AmpliaCertificateId = certificate.Id;
            order.CertificateValidityStartDate = certificate.ValidityStart;
            order.CertificateValidityEndDate = certificate.ValidityEnd;

            return (certificate.Content, certificate.ValidityStart, certificate.ValidityEnd, $"{certificate.SubjectName.GivenName} {certificate.SubjectName.Surname}");
        }

        private async Task copyAgreementToPermanentStorageAsync(Order order, Guid pendingAgreementId)
        {
            // With the Caldenia generator, only online issuance copies the agreement. Otherwise
            // AgreementStorageId is left as it was.
            if (appConfig.Value.DocumentGenerator == DocumentGenerators.Caldenia
                && order.IssueType != IssueTypes.OnlineIssuance)
            {
                return;
            }

            // Each call allocates a fresh storage id and copies the pending agreement blob from
            // Temp into Agreements. The Temp blob is not removed here.
            order.AgreementStorageId = Guid.NewGuid();

            await blobStorage.CopyAsync(BlobStorageFolders.Temp, pendingAgreementId, BlobStorageFolders.Agreements, order.AgreementStorageId.Value);
        }

        /// <summary>
        /// Verifies the signature with the issued certificate's RSA public key, using PKCS#1 v1.5
        /// padding and the agreement digest algorithm. It then stores the signature PEM-encoded, as
        /// ASCII bytes, under a new AgreementSignatureStorageId.
        /// </summary>
        private async Task verifyAgreementSignatureAndStoreAsync(
            Order order,
            byte[] certificateContent,
            byte[] toSignHash,
            byte[] signature)
        {
            using var certificateX509 = X509CertificateLoader.LoadCertificate(certificateContent);
            var publicKey = certificateX509.GetRSAPublicKey();

            if (!publicKey!.VerifyHash(toSignHash, signature, Constants.AgreementSignatureDigestAlgorithm.HashAlgorithmName, RSASignaturePadding.Pkcs1))
                throw new Classes.ApiException(ErrorCodes.BAD_SIGNATURE, "The given signature is not valid");

            var pemSignature = Util.EncodePem(signature, "RSA SIGNATURE");

            order.AgreementSignatureStorageId = Guid.NewGuid();

            await blobStorage.PutAsync(BlobStorageFolders.AgreementSignatures, order.AgreementSignatureStorageId.Value, Encoding.ASCII.GetBytes(pemSignature));
        }

        /// <summary>
        /// Reports every outcome through the response's Failure field instead of throwing. An
        /// unknown order and a mismatched issue type or status both report AuthenticationFailed. A
        /// found order with failed authentication reports Authentication, and AuthenticationResult
        /// is then included for the caller.
        /// </summary>
        public async Task<PrepareOnlineIssuanceResponse> PrepareOnlineIssuanceAsync(PublicPrepareOnlineIssuanceRequest request)
        {
            var failable = new PrepareOnlineIssuanceResponse();

            if (!appConfig.Value.OnlineIssuanceEnabled)
            {
                logger.LogDebug($"Online issuance preparation failed for order {request.OrderNumber} because online issuance is not enabled");
                failable.Failure = PrepareOnlineIssuanceFailures.Unexpected;
                return failable;
            }

            var (authentication, order) = await authenticateSubjectAsync(request);

            if (order == null)
            {
                failable.Failure = PrepareOnlineIssuanceFailures.AuthenticationFailed;
                return failable;
            }

            failable.AuthenticationResult = authentication;

            if (!authentication.Success)
            {
                failable.Failure = PrepareOnlineIssuanceFailures.Authentication;
                return failable;
            }

            // The already-issued check comes before the status check, so an issued order reports
            // AlreadyIssued rather than a status mismatch.
            if (order.IsIssued)
            {
                logger.LogDebug($"Online issuance preparation failed because order {request.OrderNumber} has already been issued");
                failable.Failure = PrepareOnlineIssuanceFailures.AlreadyIssued;
                return failable;
            }

            if (order.IssueType != IssueTypes.OnlineIssuance || order.Status != OrderStatus.OnlineIssuance)
            {
                logger.LogDebug($"Online issuance preparation failed because order {request.OrderNumber} is not an online issuance order waiting online issue");
                failable.Failure = PrepareOnlineIssuanceFailures.AuthenticationFailed;
                return failable;
            }

            if (!order.Type.AllowOnlineIssuance)
            {
                logger.LogDebug($"Online issuance preparation failed because certificate type {order.Type.Id} does not allow online issuance");
                failable.Failure = PrepareOnlineIssuanceFailures.Unexpected;
                return failable;
            }

            // The session is tied to the order number and key media type. ExpiresIn gives the
            // caller the milliseconds left until that session expires.
            var (session, state) = apiSessionProvider.CreateIssuePreparationSession(order.Number, order.KeyMediaType);

            failable.State = state;

            failable.ExpiresIn = timeProvider.GetMillisecondsUntil(session.ExpiresOn);

            failable.KeySize = order.Type.KeySize;
            failable.NonExportableKey = order.Type.NonExportableKey;
            failable.AuthorityName = order.RegistrationAuthority.Name;
            failable.AuthorityCnpj = order.RegistrationAuthority.Cnpj;
            failable.CertificateType = order.Type.Name;
            failable.HolderName = order.Holder.Name;
            failable.HolderIdentifier = order.Holder.Identifier;
            failable.OrganizationName = order.Holder.OrganizationName;
            failable.OrganizationIdentifier = order.Holder.OrganizationIdentifier;

            // An OTP session is created only when OTP is configured for online issuance. Otherwise
            // OtpState is left unset.
            if (otpConfig.Configured(OtpPurposes.OnlineIssuance))
                failable.OtpState = apiSessionProvider.CreateOtpSession(order, OtpPurposes.OnlineIssuance).Item2;

            return failable;
        }
    }
}
