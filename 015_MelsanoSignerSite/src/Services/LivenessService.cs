/*
 * Runs FaceTec liveness for electronic signatures in two stages: issuing a session token, then
 * checking a 3D liveness scan. A public token request decodes a flow action ticket. It then loads
 * the flow action, resolves the acting user and validates the signature data, and it refuses to
 * issue a token unless that data requires liveness. Authentication records a liveness transaction
 * and calls the provider. It saves the tracked database changes and rejects unsuccessful results.
 * On success it writes the selfie, the authentication type and the liveness data into the caller's
 * request and evidences objects.
 */
using Melsano.Commons.Exceptions;
using Melsano.Commons.Utils.Extensions;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Client;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Enumerations;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;
using static Melsano.Signer.Site.Services.ElectronicSignatureService;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services
{
    /// <summary>
    /// Service to implement electronic signature Liveness
    /// </summary>
    public class LivenessService
    {
        private readonly IFaceTecService faceTecService;
        private readonly ExceptionBuilder exception;
        private readonly TransactionService transactionService;
        private readonly AppDbContext dbContext;
        private readonly ILogger<LivenessService> logger;
        private readonly IFlowActionTicketProvider flowActionTicketProvider;
        private readonly FlowActionRepository flowActionRepository;
        private readonly FlowActionService flowActionService;

        public LivenessService(
            IFaceTecService faceTecService,
            ExceptionBuilder exception,
            TransactionService transactionService,
            AppDbContext dbContext,
            ILogger<LivenessService> logger,
            IFlowActionTicketProvider flowActionTicketProvider,
            FlowActionRepository flowActionRepository,
            FlowActionService flowActionService)
        {
            this.faceTecService = faceTecService;
            this.exception = exception;
            this.transactionService = transactionService;
            this.dbContext = dbContext;
            this.logger = logger;
            this.flowActionTicketProvider = flowActionTicketProvider;
            this.flowActionRepository = flowActionRepository;
            this.flowActionService = flowActionService;
        }

        public async Task<FaceTecSessionTokenResponse> GetPublicSessionTokenAsync(
            PublicElectronicSignatureLivenessTokenRequest request,
            string clientIpAddress,
            string clientUserAgent)
        {
            // The ticket supplies both the flow action id and the optional sign-rule user id used
            // for the token checks below.
            var flowActionTicket = await flowActionTicketProvider.DecodeAsync(request.Ticket, true);
            return await GetSessionTokenForFlowActionAsync(flowActionTicket.FlowActionId, flowActionTicket.SignRuleUserId, request, clientIpAddress, clientUserAgent);
        }

        public async Task<FaceTecSessionTokenResponse> GetSessionTokenForFlowActionAsync(
            Guid flowActionId,
            Guid? userId,
            FaceTecBaseRequest request,
            string clientIpAddress, 
            string clientUserAgent)
        {

            // A missing flow action is reported as a ticket-not-found error, because the id came
            // from a ticket.
            var flowAction = await flowActionRepository.SelectByIdAsync(flowActionId, true) ?? throw exception.Api(ErrorCodes.FlowActionTicketNotFound);
            var user = flowActionService.GetActionUser(flowAction, userId);
            var signatureData = await flowActionService.ValidateBasicElectronicSignatureDataAsync(flowAction, user, flowAction.Document);

            // Tokens are issued only when the validated signature data asks for liveness.
            // Otherwise the call fails before reaching the provider.
            if (!signatureData.RequireLiveness)
            {
                throw exception.Api(ErrorCodes.NotRequiredLivenessData);
            }

            return await GetSessionTokenAsync(request, clientIpAddress, clientUserAgent);
        }

        /// <summary>
        /// This method performs no flow action checks and passes the request straight to the
        /// FaceTec service.
        /// </summary>
        public async Task<FaceTecSessionTokenResponse> GetSessionTokenAsync(FaceTecBaseRequest request, string clientIpAddress, string clientUserAgent)
        {
            var sessionTokenResult = await faceTecService.SessionToken(request, clientIpAddress, clientUserAgent);
            return sessionTokenResult;
        }

        /// <summary>
        /// Authenticate signature using Liveness 3D service (FaceTec)
        /// </summary>
        public async Task<FaceTecLiveness3DResponse> AuthenticateSignatureWithLiveness3DAsync(
            BaseElectronicSignatureRequest request,
            string clientIpAddress,
            string clientUserAgent,
            SignatureEvidencesModel evidences,
            Document doc,
            User user)
        {
            // Request, Evidences and LivenessData must all be non-null. If any of them is null,
            // the method fails before a transaction is created.
            var livenessRequest = request?.Evidences?.LivenessData ?? throw exception.Api(ErrorCodes.RequriedLivenessData);

            //Create transaction Liveness
            await transactionService.CreateLivenessAsync(doc, user);

            FaceTecLiveness3DResponse livenessResult;
            try
            {
                livenessResult = await faceTecService.Liveness3D(livenessRequest, clientIpAddress, clientUserAgent);
            }
            //Provider error
            catch (Exception e)
            {
                logger.LogError(e, "Error ocurred while processing liveness request for document {DocumentId} user {UserId}", doc.Id, user.Id);
                throw exception.Api(ErrorCodes.LivenessProviderError);
            }

            // The save runs before the success check, so a failed liveness result still persists
            // the tracked changes. A provider exception skips this save.
            await dbContext.SaveChangesAsync();

            if (!livenessResult.Success)
            {
                throw exception.Api(ErrorCodes.FailedLivenessAuthentication);
            }

            // The audit trail image from the scan becomes the signature selfie and is labelled as
            // JPEG. This mutates the caller's request object.
            request.Evidences.SelfieImage = new SelfieModel()
            {
                ContentB64 = livenessRequest.Liveness3DParameters.AuditTrailImage,
                MimeType = "image/jpeg"
            };
            // evidences.AuthenticationTypes must already be non-null. Liveness3D is appended only
            // after a successful check.
            evidences.AuthenticationTypes.Add(AuthenticationTypes.Liveness3D);
            // Both the submitted scan parameters and the provider response are kept, in the
            // EvidenceLivenessModel shape.
            evidences.LivenessData = new() { FaceScan = livenessRequest.Liveness3DParameters, LivenessResponse = livenessResult };

            return livenessResult;
        }

    }
}
