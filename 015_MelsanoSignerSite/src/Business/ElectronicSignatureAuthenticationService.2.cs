/*
 * Runs the identity checks a signer can be asked to pass before an electronic signature: bio
 * sessions on a bio server, a small Pix payment whose payer must match the user's identifier, and
 * one-time codes sent by SMS, WhatsApp or e-mail. Each check has three entry points. A logged-in
 * one first verifies that the user is allowed on the flow action, a public one takes the user from
 * a decoded ticket, and a batch one is keyed by batch instead of flow action. All three lead into
 * shared private methods. Pix and code records are added to the shared AppDbContext and read back
 * through the authentication repository, so the generate or send step must run before the matching
 * validate step finds anything. Refunds and notification delivery are queued as background jobs
 * after the database save.
 */
using Grant.Id.Client;
using Hangfire;
using Melsano.GerenciaNet.Api;
using Melsano.GerenciaNet.Api.Common;
using Melsano.GerenciaNet.Api.Pix.Request;
using Melsano.GerenciaNet.Api.Pix.Response;
using Melsano.GerenciaNet.Client;
using Melsano.TelreTo.Client;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    public partial class ElectronicSignatureAuthenticationService
    {
        private readonly AppDbContext _dbContext;
        private readonly BusinessService _business;
        private readonly FlowActionRepository _flowActionRepository;
        private readonly ExceptionBuilder _exception;
        private readonly RT.Comb.ICombProvider _combProvider;
        private readonly IOptions<ElectronicSignatureAuthenticationCodeConfig> _electronicSignatureAuthenticationCodeConfig;
        private readonly IFlowActionTicketProvider _flowActionTicketProvider;
        private readonly FlowActionService _flowActionService;
        private readonly GrantIdUserService _grantIdUserService;
        private readonly TransactionService _transactionService;
        private readonly DocumentRepository _documentRepository;
        private readonly IGerenciaNetService _gerenciaNetService;
        private readonly IRestBioService _restBioService;
        private readonly ModelConverter _mc;
        private readonly IOptions<GeneralConfig> _generalConfig;
        private readonly IOptions<ElectronicSignatureConfig> _eletronicSignatureConfig;
        private readonly ElectronicSignatureAuthenticationRepository _electronicSignatureAuthenticationRepository;
        private readonly ILogger<ElectronicSignatureAuthenticationService> _logger;
        private readonly IJobScheduler _jobScheduler;
        private readonly NotificationService _notificationService;
        /// <summary>
        /// Pix settings read once in the constructor from the PixAuthentication section of
        /// ElectronicSignatureConfig; the charge ceiling, expiry, invalid-payment limit and
        /// date-filter window all come from here.
        /// </summary>
        private readonly ElectronicSignaturePixAuthenticationConfig electronicSignaturePixAuthenticationConfig;

        /// <summary>
        /// All collaborators arrive by injection. Only the Pix section of the signature config is
        /// resolved at construction and kept in its own field; the code and general options are
        /// read through Value at each use.
        /// </summary>
        public ElectronicSignatureAuthenticationService(
            AppDbContext dbContext,
            BusinessService business,
            FlowActionRepository flowActionRepository,
            ExceptionBuilder exception,
            RT.Comb.ICombProvider combProvider,
            IOptions<ElectronicSignatureAuthenticationCodeConfig> electronicSignatureAuthenticationCodeConfig,
            IFlowActionTicketProvider flowActionTicketProvider,
            FlowActionService flowActionService,
            GrantIdUserService grantIdUserService,
            TransactionService transactionService,
            DocumentRepository documentRepository,
            IGerenciaNetService gerenciaNetService,
            IRestBioService restBioService,
            ModelConverter mc,
            IOptions<GeneralConfig> generalConfig,
            IOptions<ElectronicSignatureConfig> eletronicSignatureConfig,
            ElectronicSignatureAuthenticationRepository electronicSignatureAuthenticationRepository,
            ILogger<ElectronicSignatureAuthenticationService> logger,
            IJobScheduler jobScheduler,
            NotificationService notificationService)
        {
            _dbContext = dbContext;
            _business = business;
            _flowActionRepository = flowActionRepository;
            _exception = exception;
            _combProvider = combProvider;
            _electronicSignatureAuthenticationCodeConfig = electronicSignatureAuthenticationCodeConfig;
            _flowActionTicketProvider = flowActionTicketProvider;
            _flowActionService = flowActionService;
            _grantIdUserService = grantIdUserService;
            _transactionService = transactionService;
            _documentRepository = documentRepository;
            _gerenciaNetService = gerenciaNetService;
            _restBioService = restBioService;
            _mc = mc;
            _generalConfig = generalConfig;
            _eletronicSignatureConfig = eletronicSignatureConfig;
            _electronicSignatureAuthenticationRepository = electronicSignatureAuthenticationRepository;
            _logger = logger;
            _jobScheduler = jobScheduler;
            _notificationService = notificationService;
            electronicSignaturePixAuthenticationConfig = _eletronicSignatureConfig.Value.PixAuthentication;
        }

        /// <summary>
        /// Logged-in path: the current user agent must be one of the users allowed on the flow
        /// action (its signer, or any user of a sign rule). Otherwise
        /// UserIsNotAllowedToStartElectronicSignature is thrown before any bio session is created.
        /// </summary>
        public async Task<Api.Signature.ElectronicSignatureStartBioSessionResponse> GenerateFlowActionBioSessionAsync(
            Guid flowActionId, string sessionType)
        {
            var user = _business.UserAgent();

            var flowAction = await getFlowActionAndValidateAllowedUsersAsync(flowActionId, user, includeDocumentAndSubscription: true);

            return await generateElectronicSignatureBioSessionAsync(flowAction, user, flowAction.Document, sessionType);
        }

        /// <summary>
        /// Ticket path: the ticket is decoded with expired tickets rejected. The acting user is
        /// derived from the ticket's RuleUserId on the loaded flow action rather than from a
        /// logged-in agent.
        /// </summary>
        public async Task<Api.Signature.ElectronicSignatureStartBioSessionResponse> PublicGenerateFlowActionBioSessionAsync(
            string ticket, string sessionType)
        {
            var ticketData = await _flowActionTicketProvider.DecodeAsync(ticket, throwOnExpired: true);

            var flowAction = await _flowActionRepository.SelectByIdAsync(ticketData.FlowActionId, true);
            var user = _flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);

            return await generateElectronicSignatureBioSessionAsync(flowAction, user, flowAction.Document, sessionType);
        }

        /// <summary>
        /// Shared by both flow-action paths. ValidateBasicElectronicSignatureDataAsync decides
        /// whether liveness and ID scan are required for this document and user, and those flags
        /// are passed on with a null batch.
        /// </summary>
        private async Task<Api.Signature.ElectronicSignatureStartBioSessionResponse> generateElectronicSignatureBioSessionAsync(
            FlowAction flowAction, User user, Document doc, string sessionType)
        {
            var requiredAuthentication = await _flowActionService.ValidateBasicElectronicSignatureDataAsync(flowAction, user, doc);

            return await generateElectronicSignatureBioSessionAsync(
                flowAction, user, doc, batch: null, sessionType, requiredAuthentication.RequireLiveness, requiredAuthentication.RequireIdScan);
        }

        /// <summary>
        /// Batch path: the liveness and ID scan requirements come from the batch itself. Only the
        /// first document in the arguments is loaded to tie the session to a document, and an empty
        /// Documents collection fails at the index.
        /// </summary>
        public async Task<Api.Signature.ElectronicSignatureStartBioSessionResponse> GenerateElectronicSignatureBatchBioSessionAsync(
            ElectronicSignatureBatch batch, ElectronicSignatureBatchArguments documentsBatch, string sessionType)
        {
            var user = await GetOrInitializeUserAsync(batch);
            var doc = await _documentRepository.SelectByIdAsync(documentsBatch.Documents[0].DocumentId);

            return await generateElectronicSignatureBioSessionAsync(
                flowAction: null, user, doc, batch, sessionType, batch.RequireLiveness, batch.RequireIdScan);
        }

        /// <summary>
        /// Finishes a bio session started earlier. The bio server is told to complete it with the
        /// client's ticket, the returned session id must match the stored one, and the stored
        /// outcome plus any selfie is returned.
        /// </summary>
        public async Task<Api.Signature.ElectronicSignatureCompleteBioSessionResponse> CompleteElectronicSignatureBioSessionAsync(
            Guid authenticationId, string completeTicket)
        {
            // Only sessions whose DateCompletedUtc still holds the default value match. An unknown
            // id and a filtered-out session both yield the same not-found error.
            var session = await _dbContext.ElectronicSignatureBioSessions
                .FirstOrDefaultAsync(bs => bs.Id == authenticationId && bs.DateCompletedUtc == default);
            if (session == null)
            {
                throw _exception.Api(Api.ErrorCodes.ElectronicSignatueBioSessionNotFoundErrorMessage);
            }

            byte[] selfieImg = null;
            string selfieContentType = null;

            // Get status
            TelreTo.Api.Bio.Sessions.BioSessionStatusModel status;
            switch (session.Type)
            {
                case TelreTo.Api.BioSessionTypes.Liveness:
                    var livenessStatus = await _restBioService.CompleteLivenessSessionAsync(completeTicket);
                    // A successful liveness check must produce a face image with a content type.
                    // If result data is unavailable or either part is missing, the call throws
                    // instead of reporting success without a selfie.
                    if (livenessStatus.Success == true)
                    {
                        if (livenessStatus.ResultDataAvailable)
                        {
                            var resultData = await _restBioService.GetSessionResultDataAsync(session.SessionId);
                            selfieImg = resultData.FaceData?.FaceImage?.Content;
                            selfieContentType = resultData.FaceData?.FaceImage?.ContentType;
                        }
                        if (selfieImg == null || selfieImg.Length == 0 || string.IsNullOrEmpty(selfieContentType))
                            throw new InvalidOperationException("Expected face image to be returned by bio server");
                    }

                    status = livenessStatus;
                    break;
                case TelreTo.Api.BioSessionTypes.IdentificationDocumentCapture:
                    var idCaptureStatus = await _restBioService.CompleteIdentificationDocumentCaptureSessionAsync(completeTicket);
                    // Document capture returns no selfie here; a successful capture only has to
                    // report that result data exists on the bio server.
                    if (idCaptureStatus.Success == true && idCaptureStatus.ResultDataAvailable != true)
                        throw new InvalidOperationException("Expected result data being available on bio server");

                    status = idCaptureStatus;

                    break;
                default:
                    throw _exception.Api(Api.ErrorCodes.ElectronicSignatureCaptureTypeNotSupported);
            }

            // A completion ticket belonging to another session is refused: the status from the bio
            // server must carry the same SessionId that was stored for this authentication id.
            if (status.SessionId != session.SessionId)
                throw _exception.Api(Api.ErrorCodes.ElectronicSignatueBioSessionNotFoundErrorMessage);

            session.DateCompleted = DateTimeOffset.Now;
            // A null Success from the bio server is stored as a failure.
            session.Success = status.Success ?? false;
            await _dbContext.SaveChangesAsync();

            return new Api.Signature.ElectronicSignatureCompleteBioSessionResponse
            {
                Success = session.Success,
                SelfieImage = selfieImg,
                SelfieContentType = selfieContentType,
            };
        }

        /// <summary>
        /// Returns the current Pix challenge for a logged-in signer, creating or renewing the
        /// gateway charge when needed. The user must be allowed on the flow action first.
        /// </summary>
        public async Task<Api.Signature.ElectronicSignaturePixAuthenticationResponse> GenerateFlowActionPixAuthenticationAsync(Guid flowActionId)
        {
            var user = _business.UserAgent();

            var flowAction = await getFlowActionAndValidateAllowedUsersAsync(flowActionId, user, includeDocumentAndSubscription: true);
            var pixAuthentication = await getOrCreatePixAuthenticationAsync(flowAction, user, flowAction.Document);
            return _mc.ToModel(pixAuthentication);
        }

        /// <summary>
        /// Same flow as GenerateFlowActionPixAuthenticationAsync, except that the user comes from
        /// the decoded ticket's RuleUserId instead of the logged-in agent.
        /// </summary>
        public async Task<Api.Signature.ElectronicSignaturePixAuthenticationResponse> PublicGenerateFlowActionPixAuthenticationAsync(Api.Signature.PublicElectronicSignaturePixAuthenticationRequest request)
        {
            var ticketData = await _flowActionTicketProvider.DecodeAsync(request.Ticket, throwOnExpired: true);

            var flowAction = await _flowActionRepository.SelectByIdAsync(ticketData.FlowActionId, true);
            var user = _flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);

            var pixAuthentication = await getOrCreatePixAuthenticationAsync(flowAction, user, flowAction.Document);
            return _mc.ToModel(pixAuthentication);
        }

        /// <summary>
        /// Batch Pix challenges are keyed by user and batch, with no flow action. The first
        /// document of the batch is passed along for the transaction record and for log messages.
        /// </summary>
        public async Task<Api.Signature.ElectronicSignaturePixAuthenticationResponse> GenerateElectronicSignatureBatchPixAuthenticationAsync(ElectronicSignatureBatch batch, ElectronicSignatureBatchArguments documentsBatch)
        {
            var user = await GetOrInitializeUserAsync(batch);
            var doc = await _documentRepository.SelectByIdAsync(documentsBatch.Documents[0].DocumentId);
            var pixAuthentication = await getOrCreatePixAuthenticationAsync(null, user, doc, batch);
            return _mc.ToModel(pixAuthentication);
        }

        /// <summary>
        /// Looks up the stored record by user and flow action, or by user and batch when flowAction
        /// is null, and creates a Pending one if none exists. A record whose last payment came from
        /// the wrong payer, or whose expiration date has passed, gets a new gateway charge on the
        /// same record. Otherwise the stored charge and QR code are returned unchanged.
        /// </summary>
        private async Task<ElectronicSignaturePixAuthentication> getOrCreatePixAuthenticationAsync(FlowAction flowAction, User user, Document doc, ElectronicSignatureBatch batch = null)
        {
            var pixAuthentication = flowAction is not null
                ? await _electronicSignatureAuthenticationRepository.SelectPixAuthByUserIdAndFlowActionIdAsync(user.Id, flowAction.Id)
                : await _electronicSignatureAuthenticationRepository.SelectPixAuthByUserIdAndElectronicSignatureBatchIdAsync(user.Id, batch.Id);

            if (pixAuthentication == null)
            {
                pixAuthentication = new()
                {
                    Id = Guid.NewGuid(),
                    UserId = user.Id,
                    CreationDate = DateTimeOffset.Now,
                    ElectronicSignatureBatchId = batch?.Id,
                    FlowActionId = flowAction?.Id,
                    Status = ElectronicSignaturePixAuthenticationStatus.Pending
                };

                // Only added to the context here. It is written by the next SaveChangesAsync on
                // this context, such as the one at the end of
                // createPixAuthenticationOnGatewayAsync.
                _dbContext.ElectronicSignaturePixAuthentications.Add(pixAuthentication);
            }

            if (pixAuthentication.Status == ElectronicSignaturePixAuthenticationStatus.WrongPayer || DateTimeOffset.Now > pixAuthentication.ExpirationDate)
            {
                await createPixAuthenticationOnGatewayAsync(pixAuthentication, user, doc);
            }

            return pixAuthentication;
        }

        /// <summary>
        /// Flow-action variant: finds the stored Pix record for this user and flow action and
        /// checks it against the gateway.
        /// </summary>
        public async Task<(ElectronicSignaturePixAuthentication, EvidencePixModel)> ValidatePixAuthenticationAsync(FlowAction flowAction, User user)
        {
            var pixAuthentication = await _electronicSignatureAuthenticationRepository.SelectPixAuthByUserIdAndFlowActionIdAsync(user.Id, flowAction.Id);
            return await validatePixAuthenticationAsync(pixAuthentication, user);
        }

        /// <summary>
        /// Batch variant: the record is looked up by user and batch id instead of flow action.
        /// </summary>
        public async Task<(ElectronicSignaturePixAuthentication, EvidencePixModel)> ValidatePixAuthenticationAsync(ElectronicSignatureBatch electronicSignatureBatch, User user)
        {
            var pixAuthentication = await _electronicSignatureAuthenticationRepository.SelectPixAuthByUserIdAndElectronicSignatureBatchIdAsync(user.Id, electronicSignatureBatch.Id);
            return await validatePixAuthenticationAsync(pixAuthentication, user);
        }

        /// <summary>
        /// The gateway is queried first so the stored status is current, then the status is mapped
        /// to errors. Pending means no payment yet, WrongPayer means someone other than the user
        /// paid, and anything besides Pass is a failed payment. Only a Pass record produces the
        /// evidence model.
        /// </summary>
        private async Task<(ElectronicSignaturePixAuthentication, EvidencePixModel)> validatePixAuthenticationAsync(ElectronicSignaturePixAuthentication pixAuthentication, User user)
        {
            // The identifier is sent to the gateway as the CPF filter for received payments, so
            // without it the payer cannot be matched.
            if (string.IsNullOrEmpty(user.Identifier))
            {
                throw _exception.Api(Api.ErrorCodes.ElectronicSignaturePixUserIdentifierRequired);
            }

            await fetchPixAuthenticationAsync(pixAuthentication, user.Identifier);

            if (pixAuthentication.Status == ElectronicSignaturePixAuthenticationStatus.Pending)
            {
                throw _exception.Api(Api.ErrorCodes.ElectronicSignaturePixPaymentNotDone);
            }

            if (pixAuthentication.Status == ElectronicSignaturePixAuthenticationStatus.WrongPayer)
            {
                throw _exception.Api(Api.ErrorCodes.ElectronicSignaturePixWrongPayerError);
            }

            if (pixAuthentication.Status != ElectronicSignaturePixAuthenticationStatus.Pass)
            {
                throw _exception.Api(Api.ErrorCodes.ElectronicSignaturePixPaymentFailed);
            }

            // The evidence copies the charge, end-to-end id and payer details recorded when the
            // payment was matched. fetchPixAuthenticationAsync sets PaymentDate in the same step
            // that sets Pass.
            var pixModel = new EvidencePixModel()
            {
                ChargeId = pixAuthentication.ChargeId,
                EndToEndId = pixAuthentication.EndToEndId,
                PayerMessage = pixAuthentication.PayerMessage,
                PaymentDate = pixAuthentication.PaymentDate.Value,
                PixKey = pixAuthentication.PixKey,
                QrCodeText = pixAuthentication.QrCodeText
            };

            return (pixAuthentication, pixModel);
        }

        /// <summary>
        /// Refreshes the record from the gateway in two calls: first the charge status, then the
        /// received Pix payments for that charge id paid from the given CPF. Failures of either
        /// call are logged with the record id and surfaced as ElectronicSignaturePixServiceError.
        /// </summary>
        private async Task fetchPixAuthenticationAsync(ElectronicSignaturePixAuthentication pixAuthentication, string cpf)
        {
            CobrancaResponse chargeResponse;
            try
            {
                chargeResponse = await _gerenciaNetService.ConsultarCobrancaAsync(pixAuthentication.ChargeId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error fetching pix authentication in gateway for ElectronicSignaturePixAuthentication {pixAuthentication.Id}");
                throw _exception.Api(Api.ErrorCodes.ElectronicSignaturePixServiceError);
            }

            // ATIVA is a charge still open and unpaid. The method stops with PaymentNotDone before
            // looking for received payments and without saving anything.
            if (chargeResponse.Status == CobrancaStatus.ATIVA)
            {
                throw _exception.Api(Api.ErrorCodes.ElectronicSignaturePixPaymentNotDone);
            }

            // The search window is widened on both sides by the configured threshold. With 5
            // minutes, a record created at 10:00 and checked at 10:20 searches from 09:55 to
            // 10:25.
            var thresholdTime = electronicSignaturePixAuthenticationConfig.PixDateFilterTresholdInMinutes;
            var consultarPixRecebidosRequest = new ConsultarPixRecebidosRequest
            {
                Inicio = pixAuthentication.CreationDate.AddMinutes(-thresholdTime),
                Fim = DateTimeOffset.Now.AddMinutes(thresholdTime),
                TxId = pixAuthentication.ChargeId,
                Cpf = cpf
            };

            List<ReceivedPixModel> pix;
            try
            {
                var consultarPixRecebidosResponse = await _gerenciaNetService.ConsultarPixRecebidosAsync(consultarPixRecebidosRequest);
                pix = consultarPixRecebidosResponse.Pix;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error fetching pix authentication in gateway for ElectronicSignaturePixAuthentication {pixAuthentication.Id}");
                throw _exception.Api(Api.ErrorCodes.ElectronicSignaturePixServiceError);
            }

            // Any received Pix matching the charge and CPF counts as the payer check passing. The
            // first one supplies the end-to-end id, payer message and payment time.
            if (pix.Count > 0)
            {
                var firstPix = pix.First();
                pixAuthentication.Status = ElectronicSignaturePixAuthenticationStatus.Pass;
                pixAuthentication.EndToEndId = firstPix.EndToEndId;
                pixAuthentication.PayerMessage = firstPix.InfoPagador;
                pixAuthentication.PaymentDate = firstPix.Horario;
                pixAuthentication.UpdateDate = DateTimeOffset.Now;
            }
            else if (chargeResponse.Status == CobrancaStatus.CONCLUIDA && pixAuthentication.Status != ElectronicSignaturePixAuthenticationStatus.WrongPayer)
            {
                pixAuthentication.Status = ElectronicSignaturePixAuthenticationStatus.WrongPayer;
                pixAuthentication.NumberOfInvalidPayments += 1;
                pixAuthentication.UpdateDate = DateTimeOffset.Now;
            }

            // The save and the refund job happen on both outcomes, and also when neither branch
            // changed the record. The job receives only the charge id and is queued after the
            // save.
            await _dbContext.SaveChangesAsync();
            _jobScheduler.Enqueue<IRefundPixPaymentJob>(j => j.RunAsync(pixAuthentication.ChargeId, JobCancellationToken.Null));
        }

        /// <summary>
        /// Creates a fresh immediate charge for an existing record and overwrites its charge id,
        /// Pix key, QR code and expiry, resetting status to Pending. The record keeps its id and
        /// its NumberOfInvalidPayments.
        /// </summary>
        private async Task createPixAuthenticationOnGatewayAsync(ElectronicSignaturePixAuthentication pixAuthentication, User user, Document document)
        {
            var now = DateTimeOffset.Now;
            if (string.IsNullOrEmpty(user.Identifier))
            {
                throw _exception.Api(Api.ErrorCodes.ElectronicSignaturePixUserIdentifierRequired);
            }

            // With MaxOfInvalidPayments 3, a record that has gone into WrongPayer three times can
            // never get a new charge.
            if (pixAuthentication.NumberOfInvalidPayments >= electronicSignaturePixAuthenticationConfig.MaxOfInvalidPayments)
            {
                throw _exception.Api(Api.ErrorCodes.ElectronicSignatureMaxOfInvalidPaymentsError);
            }

            // Runs before the gateway request, so it is called even when charge creation then
            // fails.
            await _transactionService.CreatePixAuthenticationAsync(document, user);

            var random = new Random();
            // The amount is drawn uniformly from 0.01 up to just below MaxChargeAmount. With a
            // maximum of 1.00 and NextDouble 0.25: 0.25 * 0.99 + 0.01 = 0.2575, sent as "0.26".
            double randomCharge = (random.NextDouble() * (electronicSignaturePixAuthenticationConfig.MaxChargeAmount - 0.01)) + 0.01;

            // Gateway expiry is in seconds, so PixExpirationMinutes 10 becomes 600. The invariant
            // culture keeps a dot as the decimal separator in the amount.
            var cobrancaRequest = new CobrancaImediataRequest
            {
                Calendario = new CalendarioModel
                {
                    Expiracao = electronicSignaturePixAuthenticationConfig.PixExpirationMinutes * 60
                },
                Devedor = new DevedorModel
                {
                    Nome = user.Name,
                    Cpf = user.Identifier
                },
                Valor = new ValorModel
                {
                    Original = randomCharge.ToString("0.00", CultureInfo.InvariantCulture)
                }
            };

            CobrancaResponse chargeResponse;
            LocationQrCodeResponse locationResponse;
            try
            {
                chargeResponse = await _gerenciaNetService.CobrancaImediataAsync(cobrancaRequest);
                // The QR code is fetched from the location returned with the charge, so both calls
                // must succeed before the record is touched. Either failure leaves it unchanged
                // and throws ElectronicSignaturePixGenerationError.
                locationResponse = await _gerenciaNetService.GerarQrCodeLocationAsync(chargeResponse.Loc.Id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error generating pix authentication in gateway for Document {document.Id} and User {user.Id}");
                throw _exception.Api(Api.ErrorCodes.ElectronicSignaturePixGenerationError);
            }

            pixAuthentication.UpdateDate = now;
            // Expiry uses the value the gateway returned rather than the one requested, counted
            // from the time captured at the start of this method.
            pixAuthentication.ExpirationDate = now.AddSeconds(chargeResponse.Calendario.Expiracao);
            pixAuthentication.ChargeId = chargeResponse.Txid;
            pixAuthentication.PixKey = chargeResponse.ChavePix;
            pixAuthentication.QrCodeText = locationResponse.Qrcode;
            pixAuthentication.Status = ElectronicSignaturePixAuthenticationStatus.Pending;

            await _dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// The phone comes from the flow action entry for this user, falling back to the caller's
        /// phone claim. No e-mail address is passed on, so any e-mail stored on the code record is
        /// cleared by the shared send step.
        /// </summary>
        public async Task<Api.Signature.SendAuthenticationCodeResponse> SendFlowActionAuthenticationCodeAsync(Guid flowActionId, bool resend, Api.RecipientType recipientType, ClaimsPrincipal userClaims)
        {
            var flowAction = await _flowActionRepository.SelectByIdAsync(flowActionId);
            var user = _business.UserAgent();
            var phoneNumber = (_flowActionService.GetActionPhoneWithUserId(flowAction, user.Id)) ?? userClaims.FindFirst("phone")?.Value;
            var cleanPhoneNumber = phoneNumber.RemovePhoneFormatCharacters();
            var response = await sendAuthenticationCodeAsync(flowAction, user, cleanPhoneNumber, resend, recipientType);
            return response;
        }

        /// <summary>
        /// Public variant: the user and recipient come from the ticket's RuleUserId. Only the field
        /// matching the recipient type is filled: the e-mail address for Email, otherwise a phone
        /// from the flow action or, failing that, the user's phone from the Grant ID user service.
        /// </summary>
        public async Task<Api.Signature.SendAuthenticationCodeResponse> PublicSendAuthenticationCodeAsync(Api.Signature.PublicSendAuthenticationCodeRequest request)
        {
            var ticketData = await _flowActionTicketProvider.DecodeAsync(request.Ticket, throwOnExpired: true);

            var flowAction = await _flowActionRepository.SelectByIdAsync(ticketData.FlowActionId);
            var user = _flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);
            string cleanPhoneNumber = null;
            string emailAddress = null;
            if (request.RecipientType == Api.RecipientType.Email)
            {
                emailAddress = _flowActionService.GetActionEmailAddress(flowAction, ticketData.RuleUserId);
            }
            else
            {
                var phoneNumber = _flowActionService.GetActionPhone(flowAction, ticketData.RuleUserId) ?? (await _grantIdUserService.GetUserAsync(user.Subject)).Phone;
                cleanPhoneNumber = phoneNumber.RemovePhoneFormatCharacters();
            }
            var response = await sendAuthenticationCodeAsync(flowAction, user, cleanPhoneNumber, request.Resend, request.RecipientType, emailAddress);
            return response;
        }

        /// <summary>
        /// Batch codes are stored per user, batch and recipient type, with the document and flow
        /// action taken from the first entry of the batch arguments. The batch agent is the only
        /// allowed user, and no e-mail address is passed on.
        /// </summary>
        public async Task<Api.Signature.SendAuthenticationCodeResponse> SendElectronicSignatureBatchAuthenticationCodeAsync(ElectronicSignatureBatch batch, bool resend, Api.RecipientType recipientType, ElectronicSignatureBatchArguments documentsBatch)
        {
            var doc = await _documentRepository.SelectByIdAsync(documentsBatch.Documents[0].DocumentId);
            var user = await GetOrInitializeUserAsync(batch);

            var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == documentsBatch.Documents[0].FlowActionId);
            if (flowAction == null)
                throw _exception.Api(Api.ErrorCodes.ElectronicSignatureBatchArgumentFlowActionNotFoundError);

            // Id of the SignRuleUsers entry for this user when the action is a sign rule, null for
            // other action types. It is handed to the notification, not used as a user id.
            var signRuleUserId = (flowAction as Entities.SignRule)?.SignRuleUsers.FirstOrDefault(ru => ru.UserId == user.Id)?.Id;

            var phoneNumber = (_flowActionService.GetActionPhoneWithUserId(flowAction, user.Id)) ?? user.Phone;
            var cleanPhoneNumber = phoneNumber.RemovePhoneFormatCharacters();

            var code = await _electronicSignatureAuthenticationRepository.SelectAuthCodeByUserIdAndElectronicSignatureBatchIdAsync(user.Id, batch.Id, recipientType);
            if (code == null)
            {
                code = new()
                {
                    UserId = user.Id,
                    ElectronicSignatureBatchId = batch.Id,
                    PhoneNumber = cleanPhoneNumber,
                    RecipientType = recipientType
                };
                await _dbContext.AddAsync(code);
            }

            return await sendAuthenticationCodeAsync(code, new() { batch.AgentId }, user, cleanPhoneNumber, null, resend, doc, flowAction, signRuleUserId);
        }

        /// <summary>
        /// Finds or creates the code record for this user, flow action and recipient type. The
        /// allowed users are the action's signer or every user of the sign rule.
        /// </summary>
        private async Task<Api.Signature.SendAuthenticationCodeResponse> sendAuthenticationCodeAsync(FlowAction flowAction, User user, string phoneNumber, bool resend, Api.RecipientType recipientType, string email = null)
        {
            var code = await _electronicSignatureAuthenticationRepository.SelectAuthCodeByUserIdAndFlowActionIdAsync(user.Id, flowAction.Id, recipientType);
            if (code == null)
            {
                code = new()
                {
                    UserId = user.Id,
                    FlowActionId = flowAction.Id,
                    PhoneNumber = phoneNumber,
                    EmailAddress = email,
                    RecipientType = recipientType
                };
                await _dbContext.AddAsync(code);
            }

            var allowedUserIds = getAllowedUserIdsForAuthentication(flowAction);

            var doc = await _documentRepository.SelectByIdAsync(flowAction.DocumentId);

            // Same SignRuleUsers lookup as in the batch path: an entry id for sign rules, null
            // otherwise.
            var signRuleUserId = (flowAction as Entities.SignRule)?.SignRuleUsers.FirstOrDefault(ru => ru.UserId == user.Id)?.Id;

            return await sendAuthenticationCodeAsync(code, allowedUserIds, user, phoneNumber, email, resend, doc, flowAction, signRuleUserId);
        }

        /// <summary>
        /// Limits are checked before any counter changes. A plain send always issues a new code. A
        /// resend issues one only when the current code expires within NewCodeExpirationTreshold
        /// minutes; otherwise the same code goes out again. With a threshold of 2 and a validity of
        /// 10, a code expiring at 10:05 resent at 10:04 is replaced by one valid until 10:14, while
        /// a resend at 10:00 repeats the old code.
        /// </summary>
        private async Task<Api.Signature.SendAuthenticationCodeResponse> sendAuthenticationCodeAsync(ElectronicSignatureAuthenticationCode code, List<Guid> allowedUserIds, User user, string phoneNumber, string email, bool resend, Document doc, FlowAction flowAction, Guid? signRuleUserId = null)
        {
            validateElectronicSignatureAuthenticationCodeRequest(code, allowedUserIds, phoneNumber, user);

            if (resend)
            {
                if (code.ExpirationDate < DateTimeOffset.Now.AddMinutes(_electronicSignatureAuthenticationCodeConfig.Value.NewCodeExpirationTreshold))
                {
                    code.Code = generateCode();
                    code.ExpirationDate = DateTimeOffset.Now.AddMinutes(_electronicSignatureAuthenticationCodeConfig.Value.CodeValidityMinutes);
                }
            }
            else
            {
                code.Code = generateCode();
                code.ExpirationDate = DateTimeOffset.Now.AddMinutes(_electronicSignatureAuthenticationCodeConfig.Value.CodeValidityMinutes);
            }

            // The latest destination replaces the stored one, so the record follows the number or
            // address used on the most recent send.
            if (code.PhoneNumber != phoneNumber)
            {
                code.PhoneNumber = phoneNumber;
            }
            if (code.EmailAddress != email)
            {
                code.EmailAddress = email;
            }

            // With MaxSms 3, sends at counts 0, 1 and 2 pass validation and a fourth request is
            // rejected.
            code.NumberOfMessagesSent += 1;

            var notification = await _notificationService.CreateElectronicSignatureAuthenticationCodeNotificationAsync(code, doc, flowAction, signRuleUserId);
            // Only SMS and WhatsApp sends create a transaction; e-mail sends do not.
            if (code.RecipientType == Api.RecipientType.Sms)
            {
                await _transactionService.CreateSmsAuthenticationCodeAsync(doc, user);
            }
            else if (code.RecipientType == Api.RecipientType.Whatsapp)
            {
                await _transactionService.CreateWhatsappAuthenticationCodeAsync(doc, user);
            }
            // The notification and the code changes are saved before the job is queued, so the job
            // can load the notification by its id.
            await _dbContext.AddAsync(notification);
            await _dbContext.SaveChangesAsync();
            _jobScheduler.Enqueue<INotifyJob>(j => j.RunSendAuthenticationCodeAsync(notification.Id, JobCancellationToken.Null, null, resend));

            return new Api.Signature.SendAuthenticationCodeResponse
            {
                RecipientPhoneLastDigits = phoneNumber?[Math.Max(0, phoneNumber.Length - 4)..],
                Email = email
            };
        }

        /// <summary>
        /// Checks, in this order: a supported recipient type, sends below the per-type limit
        /// (MaxEmails, MaxWhatsapps, otherwise MaxSms), wrong guesses below MaxAttempts, a phone
        /// for non-e-mail sends, and a user in the allowed list.
        /// </summary>
        private void validateElectronicSignatureAuthenticationCodeRequest(ElectronicSignatureAuthenticationCode code, List<Guid> allowedUserIds, string phoneNumber, User user)
        {
            if (!new[] { Api.RecipientType.Email, Api.RecipientType.Sms, Api.RecipientType.Whatsapp }.Contains(code.RecipientType))
            {
                throw _exception.Api(Api.ErrorCodes.RecipientTypeInformedIsNotSupportedSMSOptionsErrorMessage);
            }

            // IdRecipientType 0 =Email
            var isByEmail = code.RecipientType == Api.RecipientType.Email;

            if (code != null)
            {
                var maxNumberOfSMSMessages =
                    code.RecipientType == Api.RecipientType.Email ? _electronicSignatureAuthenticationCodeConfig.Value.MaxEmails :
                    code.RecipientType == Api.RecipientType.Whatsapp ? _electronicSignatureAuthenticationCodeConfig.Value.MaxWhatsapps :
                    _electronicSignatureAuthenticationCodeConfig.Value.MaxSms;
                if (code.NumberOfMessagesSent >= maxNumberOfSMSMessages)
                {
                    throw _exception.Api(Api.ErrorCodes.MaximumNumberOfTriesErrorMessage);
                }

                if (code.NumberOfAttempts >= _electronicSignatureAuthenticationCodeConfig.Value.MaxAttempts)
                {
                    throw _exception.Api(Api.ErrorCodes.NumberOfAuthenticationAttemptsExceededErrorMessage, getAuthenticationTypeMessageObject(code.RecipientType));
                }
            }

            if (isByEmail == false && string.IsNullOrEmpty(phoneNumber))
            {
                throw _exception.Api(Api.ErrorCodes.RecipientHasNoCellphoneNumberForSMSErrorMessage);
            }

            validateAllowedUsersForElectronicSignature(allowedUserIds, user);
        }

        /// <summary>
        /// Checks a code typed by the user against the record for this user, flow action and
        /// recipient type. SMS is assumed when no type is given.
        /// </summary>
        public async Task<ElectronicSignatureAuthenticationCode> ValidateCodeAsync(Guid userId, FlowAction flowAction, string code, Api.RecipientType recipientType = Api.RecipientType.Sms)
        {
            var authenticationCode = await _electronicSignatureAuthenticationRepository.SelectAuthCodeByUserIdAndFlowActionIdAsync(userId, flowAction.Id, recipientType);
            return await validateCodeAsync(authenticationCode, code, recipientType);
        }

        /// <summary>
        /// Batch variant: the record is looked up by user, batch id and recipient type.
        /// </summary>
        public async Task<ElectronicSignatureAuthenticationCode> ValidateCodeAsync(Guid userId, ElectronicSignatureBatch electronicSignatureBatch, string code, Api.RecipientType recipientType = Api.RecipientType.Sms)
        {
            var authenticationCode = await _electronicSignatureAuthenticationRepository.SelectAuthCodeByUserIdAndElectronicSignatureBatchIdAsync(userId, electronicSignatureBatch.Id, recipientType);
            return await validateCodeAsync(authenticationCode, code, recipientType);
        }

        /// <summary>
        /// Anonymous object passed as error-message data. Any type other than Email and Whatsapp is
        /// labelled SMS.
        /// </summary>
        private static object getAuthenticationTypeMessageObject(Api.RecipientType recipientType)
        {
            return new
            {
                Type = recipientType switch
                {
                    Api.RecipientType.Email => "e-mail",
                    Api.RecipientType.Whatsapp => "Whatsapp",
                    _ => "SMS"
                }
            };
        }

        /// <summary>
        /// Every check that gets past the missing, exhausted and expired tests counts as an
        /// attempt, and the count is saved before the comparison, so a wrong guess is counted even
        /// though the call then throws. With MaxAttempts 3, a fourth check is refused without
        /// comparing.
        /// </summary>
        private async Task<ElectronicSignatureAuthenticationCode> validateCodeAsync(ElectronicSignatureAuthenticationCode authenticationCode, string code, Api.RecipientType recipientType)
        {
            var authenticationTypeMessageObject = getAuthenticationTypeMessageObject(recipientType);

            if (authenticationCode == null)
            {
                throw _exception.Api(Api.ErrorCodes.AuthenticationCodeNotFoundErrorMessage, authenticationTypeMessageObject);
            }

            if (authenticationCode.NumberOfAttempts >= _electronicSignatureAuthenticationCodeConfig.Value.MaxAttempts)
            {
                throw _exception.Api(Api.ErrorCodes.NumberOfAuthenticationAttemptsExceededErrorMessage, authenticationTypeMessageObject);
            }

            if (authenticationCode.ExpirationDate < DateTimeOffset.Now)
            {
                throw _exception.Api(Api.ErrorCodes.AuthenticationCodeExpiredErrorMessage, authenticationTypeMessageObject);
            }

            authenticationCode.NumberOfAttempts += 1;
            await _dbContext.SaveChangesAsync();

            // Surrounding whitespace in the user's input is ignored, and a wrong code reports the
            // same error as a missing record.
            if (authenticationCode.Code != code.Trim())
            {
                throw _exception.Api(Api.ErrorCodes.AuthenticationCodeNotFoundErrorMessage, authenticationTypeMessageObject);
            }

            return authenticationCode;
        }

        /// <summary>
        /// A signer action allows exactly its own user, and a sign rule allows every user in
        /// SignRuleUsers. Any other action type throws NotSupportedException.
        /// </summary>
        private List<Guid> getAllowedUserIdsForAuthentication(FlowAction flowAction)
        {
            return flowAction switch
            {
                Entities.Signer signer => new List<Guid> { signer.UserId },
                Entities.SignRule signRule => signRule.SignRuleUsers.ConvertAll(ru => ru.UserId),
                _ => throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}")
            };
        }

        /// <summary>
        /// Loads the action, with its document and subscription when asked, and throws unless the
        /// user is in its allowed list.
        /// </summary>
        private async Task<FlowAction> getFlowActionAndValidateAllowedUsersAsync(Guid flowActionId, User user, bool includeDocumentAndSubscription = false)
        {
            var flowAction = await _flowActionRepository.SelectByIdAsync(flowActionId, include: includeDocumentAndSubscription);
            var allowedUserIds = getAllowedUserIdsForAuthentication(flowAction);
            validateAllowedUsersForElectronicSignature(allowedUserIds, user);

            return flowAction;
        }

        /// <summary>
        /// Reuses the current user agent when one is set. Otherwise the business context is
        /// initialized from the batch's agent and that agent is returned.
        /// </summary>
        public async Task<User> GetOrInitializeUserAsync(DocumentBatch batch)
        {
            var user = _business.UserAgentIfAny();
            if (user != null)
                return user;

            await _business.InitializeAsync(batch.Agent);
            return _business.UserAgent();
        }

        /// <summary>
        /// An empty list rejects every user.
        /// </summary>
        private void validateAllowedUsersForElectronicSignature(List<Guid> allowedUserIds, User user)
        {
            if (!allowedUserIds.Any(userId => userId == user.Id))
            {
                throw _exception.Api(Api.ErrorCodes.UserIsNotAllowedToStartElectronicSignature);
            }
        }

        /// <summary>
        /// Draws a number from Pki.SecureRandom between the configured token bounds and returns it
        /// as plain digits with no padding.
        /// </summary>
        private string generateCode()
        {
            var rng = new Pki.SecureRandom();
            return rng.Next(Classes.Constants.AuthenticationCode.TokenMinValue, Classes.Constants.AuthenticationCode.TokenMaxValue).ToString();
        }
    }
}
