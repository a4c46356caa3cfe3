/*
 * Runs the online-issuance flow, in which a holder who already has an A3 e-CPF signs the agreement
 * and gets a new certificate without an in-person step. The flow also starts order validation,
 * including taking over an order from another registration authority, reveals issue key one, and
 * checks the subject's issue keys against a lockout counter. Online issuance runs in two calls.
 * SignOnlineIssuanceAgreementAsync stores the signed agreement and opens an agreement session
 * holding the CSR, the blob ids and the agreement hash. CompleteOnlineIssuanceAsync takes that
 * session back, checks the holder's signature over the hash and issues the certificate. Most
 * public methods persist through UpdateAndSaveOrderAsync, which stamps UpdateDate before saving
 * the context.
 */
using Melsano.Spa.Engine.Services;
using System;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Commons.BlobStorage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public partial class OrderService : IOrderService
    {
        /// <summary>
        /// First of the two online-issuance calls: it builds the signed agreement, parks it in
        /// temporary blob storage and returns the hash the holder must sign, together with a
        /// session state token for the second call.
        /// </summary>
        public async Task<SignOnlineIssuanceAgreementResponse> SignOnlineIssuanceAgreementAsync(Entities.Order order, SignOnlineIssuanceAgreementRequest request, Classes.OnlineIssuanceSession session)
        {
            ensureOnlineIssuanceOrder(order);

            // The holder's certificate signature is joined with the transfer data saved earlier in
            // the session to produce the signed agreement bytes.
            var signedAgreement = await completePdfSignatureAsync(request.HolderCertificateSignature, session.AgreementTransferDataId);
            var signedAgreementId = Guid.NewGuid();
            await blobStorage.PutAsync(Classes.BlobStorageFolders.Temp, signedAgreementId, signedAgreement);

            // The hash is computed over the signed agreement bytes with the same algorithm whose
            // OID is returned below. CompleteOnlineIssuanceAsync verifies the holder's signature
            // against this exact value.
            var agreementToSignHash = Classes.Constants.AgreementSignatureDigestAlgorithm.ComputeHash(signedAgreement);

            // The new session carries everything the completion step needs: the CSR, the temporary
            // blob ids of the agreement and the holder certificate, and the hash. The client keeps
            // only the returned state.
            var (agreementSession, state) = apiSessionProvider.CreateOnlineIssuanceAgreementSession(order.Number, session.Csr, signedAgreementId, agreementToSignHash, session.HolderCertificateBlobId);
            return new SignOnlineIssuanceAgreementResponse
            {
                State = state,
                ExpiresIn = timeProvider.GetMillisecondsUntil(agreementSession.ExpiresOn),
                AgreementToSignHash = new DigestAlgorithmAndValueModel
                {
                    Algorithm = Classes.Constants.AgreementSignatureDigestAlgorithm.Oid,
                    Value = agreementToSignHash
                }
            };
        }

        /// <summary>
        /// Second online-issuance call. It verifies the agreement signature, moves the holder
        /// certificate into the holder's files, issues the certificate on Amplia, stores the
        /// agreement and approves the order.
        /// </summary>
        public async Task<CompleteCertificateIssuingResponse> CompleteOnlineIssuanceAsync(Entities.Order order, CompleteOnlineIssuanceRequest request, Classes.OnlineIssuanceAgreementSession session)
        {
            ensureOnlineIssuanceOrder(order);

            // A certificate id already on the order means this step has run before, so a repeat
            // call is rejected instead of issuing twice.
            if (order.AmpliaCertificateId.HasValue)
            {
                throw new Classes.ApiException(ErrorCodes.NotValidCertificateStatusToBlocked, $"The certificate for order {order.Number} has already been issued");
            }

            var csr = Pki.Csr.Decode(session.Csr);
            // The signature must be made with the private key matching the CSR's public key, over
            // the hash stored in the session, so only the key being certified can complete the
            // order.
            if (!csr.SubjectPublicKey.VerifyHash(Classes.Constants.AgreementSignatureDigestAlgorithm, session.AgreementToSignHash, request.AgreementSignature))
            {
                throw new Classes.ApiException(ErrorCodes.OnlineIssuanceAgreementSignatureDoesNotMatch, "The given signature is not valid");
            }

            await ensurePepHolderIssuedPresentiallyAsync(order);

            order.MachineName = request.MachineName;
            order.MachineUserName = request.MachineUserName;

            // A new id is generated here and used both as the entity key and as the blob name in
            // the HolderFiles folder.
            var holderCertificateFile = new Entities.HolderFile
            {
                Id = Guid.NewGuid(),
                Holder = order.Holder,
                FileName = fileNames.Value.CertificateUsedForOnlineIssuance,
                MimeType = "application/pkix-cert",
                Type = nameof(HolderFileTypes.HolderCertificate),
                CreationDate = timeProvider.Now,
            };

            // The holder certificate is copied from Temp rather than moved. The temporary copy is
            // deleted only at the end, so an exception before then leaves it in place.
            await blobStorage.CopyAsync(Classes.BlobStorageFolders.Temp, session.HolderCertificateBlobId, Classes.BlobStorageFolders.HolderFiles, holderCertificateFile.Id);
            dbContext.HolderFiles.Add(holderCertificateFile);

            order.DossierStorageId = await generateDossierSignedWithSealCertificateIfConfiguredAsync(order, [holderCertificateFile]);

            // issuePendingApproval is false because the agreement signature has just been
            // verified, so the certificate is issued directly and the order is marked Approved
            // right after.
            var certificate = await issueOnAmpliaAsync(order, session.Csr, issuePendingApproval: false, timeProvider.Now);

            await copyAgreementToPermanentStorageAsync(order, session.SignedAgreementId);
            // This runs after issuance because it needs the issued certificate's content.
            await verifyAgreementSignatureAndStoreAsync(order, certificate.content, session.AgreementToSignHash, request.AgreementSignature);

            order.ApprovalDate = timeProvider.Now;
            await SetStatusAsync(order, OrderStatus.Approved);
            var orderNotification = createOrderNotification(order, NotificationTypes.CertificateApproval, EventTypes.OrderApproved);
            entitiesRepository.AddEvent(null, EventTypes.CertificateAutomaticallyIssued, order);

            var response = await finishCertificateIssuingAsync(order, certificate, orderNotification);

            // Deletion is last, after the response is built, so a failure at any earlier step
            // never removes the temporary holder certificate.
            await blobStorage.DeleteIfExistsAsync(Classes.BlobStorageFolders.Temp, session.HolderCertificateBlobId);

            return response;
        }

        /// <summary>
        /// Returns whether the holder may use the email bound to their identifier. It returns true
        /// when the feature is off, when the holder has no normalized email, or when the OTP
        /// session is null or confirmed a different destination.
        /// </summary>
        private async Task<bool> tryBindOnlineIssuanceHolderEmailIfEnabledAsync(Entities.Order order, OtpSuccessSession otpSuccessSession)
        {
            if (!appConfig.Value.EnableOneIdentifierPerEmail)
            {
                return true;
            }

            if (string.IsNullOrEmpty(order.Holder.NormalizedEmailAddress) ||
                otpSuccessSession?.NormalizedDestination != order.Holder.NormalizedEmailAddress)
            {
                return true;
            }

            // When no binding exists yet, one is created for this identifier and the result is
            // true. When a binding exists, the result is true only if it belongs to the same
            // identifier.
            var holderEmail = await identifierEmailAddressService.GetAsync(order.Holder.EmailAddress);
            if (holderEmail is null)
            {
                identifierEmailAddressService.Create(order.Holder.Identifier, order.Holder.EmailAddress);
                return true;
            }

            return order.Holder.Identifier == holderEmail.Identifier;
        }

        /// <summary>
        /// Guard shared by both online-issuance calls. It requires the feature switch, the
        /// OnlineIssuance issue type and PendingSubject status, in that order, and throws an
        /// ApiException on the first failure.
        /// </summary>
        private void ensureOnlineIssuanceOrder(Entities.Order order)
        {
            if (!appConfig.Value.OnlineIssuanceEnabled)
            {
                throw new Classes.ApiException(ErrorCodes.OnlineIssuanceNotEnabled, "Online issuance is not enabled");
            }
            if (order.IssueType != IssueTypes.OnlineIssuance)
            {
                throw new Classes.ApiException(ErrorCodes.OrderIsNotOnlineIssuance, $"Order {order.Number} is not an online issuance order");
            }
            if (order.Status != OrderStatus.PendingSubject)
            {
                throw new Classes.ApiException(ErrorCodes.InvalidOrderStatus, $"Cannot perform this operation on order {order.Number} because its status is {order.Status} (expected: {OrderStatus.PendingSubject})");
            }
        }

        /// <summary>
        /// Returns null when the holder certificate is acceptable, otherwise the first failing
        /// check. The checks run in order: trust chain, natural person and not legal entity, A3
        /// type, CPF equal to the order holder's identifier, and NonRepudiation key usage.
        /// </summary>
        private async Task<StartOnlineIssuanceFailures?> validateHolderCertificateAsync(Entities.Order order, Pki.PKCertificate holderCertificate)
        {
            var trustArbitrator = await trustArbitratorService.GetTrustArbitratorAsync();
            var validationResults = holderCertificate.Validate(trustArbitrator);
            if (!validationResults.IsValid)
            {
                logger.LogDebug($"Online issuance rejected the holder certificate of order {order.Number} because it is not trusted");
                return StartOnlineIssuanceFailures.CertificateNotTrusted;
            }

            var fields = holderCertificate.PkiBrazil;
            // A certificate flagged as both natural person and legal entity is rejected as well.
            if (!fields.IsPessoaFisica || fields.IsPessoaJuridica)
            {
                logger.LogDebug($"Online issuance rejected the holder certificate of order {order.Number} because it is not an e-CPF");
                return StartOnlineIssuanceFailures.CertificateIsNotPessoaFisica;
            }

            if (fields.CertificateType != Pki.IcpBrasilCertificateFields.CertificateTypes.A3)
            {
                logger.LogDebug($"Online issuance rejected the holder certificate of order {order.Number} because it is a {fields.CertificateType}, not an A3");
                return StartOnlineIssuanceFailures.CertificateIsNotA3;
            }

            if (fields.CPF != order.Holder.Identifier)
            {
                logger.LogDebug($"Online issuance rejected the holder certificate of order {order.Number} because its CPF does not match the order's holder");
                return StartOnlineIssuanceFailures.OrderHolderIdentifierDoesNotMatch;
            }

            // A certificate with no KeyUsage extension at all is treated as not valid for signing.
            if (!holderCertificate.KeyUsage.HasValue || !holderCertificate.KeyUsage.Value.HasFlag(Pki.KeyUsage.NonRepudiation))
            {
                logger.LogDebug($"Online issuance rejected the holder certificate of order {order.Number} because it cannot be used for signing");
                return StartOnlineIssuanceFailures.CertificateNotValidForSigning;
            }

            return null;
        }

        /// <summary>
        /// Only orders waiting validation, pending validation, pending or blocked are accepted. Any
        /// other status returns a failure without changes.
        /// </summary>
        public async Task<StartValidationResponse> StartValidationAsync(Entities.Order order, Entities.User user, StartValidationRequest request)
        {
            // Pending is where an unlinked validation returns the order (UnlinkValidationAsync).
            if (order.Status is not OrderStatus.WaitingValidation and not OrderStatus.PendingValidation and not OrderStatus.Pending and not OrderStatus.Blocked)
            {
                return new StartValidationResponse
                {
                    Failure = StartValidationFailures.InvalidOrderStatus
                };
            }

            // A Blocked order keeps its status and current validation agent. Only the start event
            // is recorded and saved.
            if (order.Status != OrderStatus.Blocked)
            {
                order.ValidationAgentId = user.Id;
                await SetStatusAsync(order, OrderStatus.PendingValidation);
            }

            entitiesRepository.AddEvent(user, EventTypes.OrderValidationStarted, order);
            await UpdateAndSaveOrderAsync(order);

            return new StartValidationResponse
            {
                OrderNumber = order.Number
            };
        }

        /// <summary>
        /// Checks if order exists, it is not from self operator and, when it belongs to another registration authority, whether it can be validated.
        /// </summary>
        /// <returns>A ValidationCheckupResponse with the failure, if any.</returns>
        public async Task<ValidationCheckupResponse> GetValidationCheckupAsync(string number, Entities.RegistrationAuthority registrationAuthority)
        {
            var order = await orderRepository.SelectByNumberAsync(number);

            if (order is null)
            {
                return new ValidationCheckupResponse
                {
                    Failure = StartValidationFailures.OrderNotFound
                };
            }

            if (isSelfOperationDenied(order))
            {
                return new ValidationCheckupResponse
                {
                    Failure = StartValidationFailures.CannotOperateOnSelfIssuedOrder
                };
            }

            // Orders of the caller's own registration authority pass without the cross-authority
            // checks.
            if (order.RegistrationAuthorityId == registrationAuthority.Id)
            {
                // Order is from the same registration authority
                return new ValidationCheckupResponse
                {
                    OrderNumber = order.Number
                };
            }

            // Order is from another registration authority
            var checkupFailure = validateCanStartValidationAcrossRegistrationAuthorities(order, registrationAuthority);
            // The name of the order's authority is returned only when it may be taken over, so a
            // failed checkup does not reveal it.
            return new ValidationCheckupResponse
            {
                Failure = checkupFailure,
                OrderNumber = order.Number,
                BelongsToOtherRegistrationAuthority = true,
                RegistrationAuthorityName = checkupFailure is null ? order.RegistrationAuthority.Name : null
            };
        }

        /// <summary>
        /// Moves an order from its authority to the caller's, records the transfer and then starts
        /// validation. The transfer is saved by the UpdateAndSaveOrderAsync call inside
        /// StartValidationAsync.
        /// </summary>
        public async Task<StartValidationResponse> StartValidationAcrossRegistrationAuthoritiesAsync(string number, Guid registrationAuthorityId, Entities.User user, StartValidationRequest request)
        {
            var order = await orderRepository.SelectByNumberAsync(number);
            if (order is null)
            {
                return new StartValidationResponse
                {
                    Failure = StartValidationFailures.OrderNotFound
                };
            }

            if (isSelfOperationDenied(order, user))
            {
                return new StartValidationResponse
                {
                    Failure = StartValidationFailures.CannotOperateOnSelfIssuedOrder
                };
            }

            var newRegistrationAuthority = await registrationAuthorityRepository.SelectRequiredByIdAsync(registrationAuthorityId);
            // An order already in the target authority is refused here as InvalidOrderStatus,
            // because this path is only for transfers.
            StartValidationFailures? checkupFailure = order.RegistrationAuthorityId == newRegistrationAuthority.Id
                ? StartValidationFailures.InvalidOrderStatus
                : validateCanStartValidationAcrossRegistrationAuthorities(order, newRegistrationAuthority);

            if (checkupFailure is not null)
            {
                return new StartValidationResponse
                {
                    Failure = checkupFailure
                };
            }

            // The current authority is recorded as the original before reassignment, and both ids
            // and navigation properties are set so they stay in step.
            var originalRegistrationAuthority = order.RegistrationAuthority;

            order.OriginalRegistrationAuthorityId = originalRegistrationAuthority.Id;
            order.OriginalRegistrationAuthority = originalRegistrationAuthority;
            order.RegistrationAuthorityId = newRegistrationAuthority.Id;
            order.RegistrationAuthority = newRegistrationAuthority;

            entitiesRepository.AddEvent(user, EventTypes.OrderTransferedToAnotherRegistrationAuthority, order, $"From: {originalRegistrationAuthority.Id}");

            // The cross-authority check requires WaitingValidation with no agent, so
            // StartValidationAsync accepts the order, assigns the agent and sets
            // PendingValidation.
            return await StartValidationAsync(order, user, request);
        }

        /// <summary>
        /// Returns the first reason a takeover is refused, or null. Checks run in order: the config
        /// switch, the same certification authority, the Blank issue type, and WaitingValidation
        /// status with no validation agent yet.
        /// </summary>
        private StartValidationFailures? validateCanStartValidationAcrossRegistrationAuthorities(Entities.Order order, Entities.RegistrationAuthority registrationAuthority)
        {
            if (!orderConfig.Value.AllowValidationAcrossRegistrationAuthorities)
            {
                return StartValidationFailures.DenyValidationAcrossRegistrationAuthorities;
            }

            if (order.RegistrationAuthority.CertificationAuthorityId != registrationAuthority.CertificationAuthorityId)
            {
                return StartValidationFailures.DenyValidationAcrossCertificationAuthorities;
            }

            if (order.IssueType != IssueTypes.Blank)
            {
                return StartValidationFailures.InvalidIssueType;
            }

            if (order.Status != OrderStatus.WaitingValidation || order.ValidationAgentId.HasValue)
            {
                return StartValidationFailures.InvalidOrderStatus;
            }

            return null;
        }

        /// <summary>
        /// Reveals issue key one to the current agent. Each reveal is recorded as an event and
        /// saved before the key is returned.
        /// </summary>
        public async Task<string> GetIssueKeyOneAsync(Entities.Order order)
        {
            if (orderConfig.Value.DisableIssueKey1)
            {
                throw new Classes.ApiException(ErrorCodes.IssueKey1Disabled, $"IssueKey1 is disabled");
            }

            // An empty protected key means no key one was generated for this order.
            if (string.IsNullOrEmpty(order.ProtectedIssueKey1))
            {
                throw new Classes.ApiException(ErrorCodes.InvalidOrderStatus, $"The order has not yet generate protected issue key one or keyMediaType is not {KeyMediaTypes.PC}");
            }

            var issueKey1 = order.GetIssueKey1(dataProtectionProvider);
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderIssuanceCodeOneRevealed, order);
            await entitiesRepository.SaveChangesAsync();

            return issueKey1;
        }

        public async Task UpdateAndSaveOrderAsync(Entities.Order order)
        {
            order.UpdateDate = timeProvider.Now;
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Builds a PAdES signer on the basic policy with LTV attributes off, and with validity,
        /// issuer and revocation checks of the signer certificate turned off.
        /// </summary>
        private Pki.Pades.PadesSigner startPades()
        {
            var signer = new Pki.Pades.PadesSigner();
            var policy = Pki.Pades.PadesPolicySpec.GetBasic();
            // Disable LTV
            policy.SignerSpecs.AttributeGeneration.EnableLtv = false;
            signer.SetPolicy(policy);
            signer.SetCertificateValidationConfigurator(options =>
            {
                options.ValidateValidity = false;
                options.ValidateIssuer = false;
                options.ValidateRevocationStatus = false;
            });

            return signer;
        }

        /// <summary>
        /// Public entry for the subject. The status must be WaitingIssue before issuing starts, and
        /// the order is saved once afterwards.
        /// </summary>
        public async Task<StartCertificateIssuingResponse> StartCertificateIssuingBySubjectAsync(Entities.Order order, PublicStartCertificateIssuingRequest request)
        {
            ensureWaitingIssueOrderStatus(order);
            var response = await startCertificateIssuingAsync(order, request);
            await UpdateAndSaveOrderAsync(order);
            return response;
        }

        private static void ensureWaitingIssueOrderStatus(Entities.Order order)
        {
            if (order.Status != OrderStatus.WaitingIssue)
            {
                throw new Classes.ApiException(ErrorCodes.InvalidOrderStatus, $"Cannot perform this operation on order {order.Id} because its status is {order.Status} (expected: {OrderStatus.WaitingIssue})");
            }
        }

        /// <summary>
        /// Compares the submitted issue keys with the ones stored on the order and updates the
        /// subject lock. A locked order returns Blocked at once without checking the keys.
        /// </summary>
        private async Task<SubjectAuthenticationResult> validateAuthenticateOrderAndUpdateLockAsync(Entities.Order order, string issueKey1, string issueKey2)
        {
            var result = new SubjectAuthenticationResult();
            // Determine if order requires issue key 1
            var usesIssueKey1 = order.UsesIssueKey1(orderConfig.Value.DisableIssueKey1);
            logger.LogDebug($"Validating authentication of order {order.Number}" +
                (generalConfig.Value.EnableSensitiveDataLogging ? $"-- issueKey1: {(usesIssueKey1 ? $"'{issueKey1}'" : "<not enabled>")}, issueKey2: '{issueKey2}'" : ""));

            if (order.SubjectLock.CheckLocked(timeProvider, orderConfig.Value.SubjectAuth, out var lockState))
            {
                logger.LogDebug($"Validating authentication failed because order {order.Number} is locked");
                result.LockState = mc.ToModel(lockState);
                result.Failure = SubjectAuthenticationFailures.Blocked;
                return result;
            }

            // Key one is unprotected only when the order uses it, so its expected value stays null
            // otherwise.
            var issueKey1Expected = usesIssueKey1 ? order.GetIssueKey1(dataProtectionProvider) : null;
            var issueKey2Expected = order.GetIssueKey2(dataProtectionProvider);

            if (generalConfig.Value.EnableSensitiveDataLogging) // log sensitive data
            {
                logger.LogDebug($"Expected order keys for order {order.Number}: '{issueKey1Expected ?? "<key1 not enabled>"}' and '{issueKey2Expected}'");
            }

            var updateLock = false;

            // Success needs key two to match, and key one as well when it is used. For example,
            // with key one disabled, only key two is compared.
            if ((!usesIssueKey1 || issueKey1Expected == issueKey1) && issueKey2Expected == issueKey2)
            {
                logger.LogDebug($"Issue keys are correct for order {order.Number}");

                entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderIssuanceCodesSuccessfulEntry, order);

                order.SubjectLock.RegisterSuccess();
                result.Success = true;
                updateLock = true;
            }
            else
            {
                // With both keys in use and exactly one correct, the result is KeepTrying. With
                // both wrong, or with key one unused and key two wrong, the result is
                // IssueCodeIncorrect.
                if (usesIssueKey1 && (issueKey1Expected == issueKey1 || issueKey2Expected == issueKey2))
                {
                    logger.LogDebug($"One of the issue keys are incorrect for order {order.Number}");
                    result.Failure = SubjectAuthenticationFailures.IssueCodeIncorrectKeepTrying;
                }
                else
                {
                    logger.LogDebug($"Both issue keys incorrect for order {order.Number}");
                    result.Failure = SubjectAuthenticationFailures.IssueCodeIncorrect;
                }

                // Every failure counts against the lock. When this failure reaches the threshold,
                // a second event records that the limit was exceeded.
                order.SubjectLock.RegisterFailure(timeProvider, orderConfig.Value.SubjectAuth, out lockState);
                entitiesRepository.AddEvent(null, EventTypes.OrderIssuanceCodesIncorrectEntry, order);
                if (lockState.IsLocked)
                {
                    entitiesRepository.AddEvent(null, EventTypes.OrderIssuanceCodesThresholdExceeded, order);
                }

                updateLock = true;
                result.LockState = mc.ToModel(lockState);
            }

            // Both branches set the flag, so every attempt that gets past the lock check is saved,
            // along with its events and lock state.
            if (updateLock)
            {
                await UpdateAndSaveOrderAsync(order);
            }

            return result;
        }
    }
}
