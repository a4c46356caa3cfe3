using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.VideoConference;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.NtpSync;
using Melsano.Commons.SmsSender;
using Melsano.Pki;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Compression;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Authorization;
using Hangfire.States;
using System.Security.Claims;
using Melsano.Amplia.Api;
using Melsano.Audit.Api;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Http.HttpResults;
using Hangfire.Server;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Security;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine;
using Hangfire.Common;
using Hangfire.Storage;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public partial class OrderService : IOrderService
    {
        /// <summary>
        /// Handles the recording-uploaded notification. Rooms, orders or conferences that are not
        /// found here are only logged on a shared service, where notifications from other instances
        /// are expected. Otherwise they throw.
        /// </summary>
        public async Task OnVideoconferenceUploadedAsync(VideoConferenceUploadedRequest request)
        {
            string orderNumber;

            var tuple = Util.GetDataFromVideoconferenceRoomName(request.Fqn);
            string siteName = tuple.Item2;
            orderNumber = tuple.Item3;

            // The site part of the room name must match this instance's site name, ignoring case.
            if (!siteName.Equals(Util.GetVideoconferenceRoomSiteName(generalConfig.Value.SiteName), StringComparison.OrdinalIgnoreCase))
            {
                if (jitsiConfig.Value.IsSharedService)
                {
                    logger.LogInformation($"Received recording_uploaded notification for room {request.Fqn} that appears to be from foreign video conference");
                    return;
                }
                throw new ApiException(ErrorCodes.VideoconferenceRecordingUploadedNotificationInvalidRoomName, $"Received recording_uploaded notification for room {request.Fqn} that does not belong to this instance");
            }

            var videoConferenceIndex = tuple.Item4;

            Order order = await orderRepository.SelectByNumberAsync(orderNumber);
            if (order == null)
            {
                if (jitsiConfig.Value.IsSharedService)
                {
                    logger.LogInformation($"Received recording_uploaded notification for order {orderNumber} that appears to be from foreign video conference");
                    return;
                }
                throw new ApiException(ErrorCodes.OrderNotFound, $"Order {orderNumber} not found");
            }

            // Primeiro, procura pelo número da sala
            bool isCurrentVideoconferenceRoom = order.ActiveVideoConference?.Index == videoConferenceIndex;
            // A recording can arrive for an older conference of the order. That conference is then
            // looked up by order number and index instead of using the active one.
            VideoConference videoConference = isCurrentVideoconferenceRoom ? order.ActiveVideoConference : await dbContext.VideoConferences.Where(v => v.Order.NormalizedNumber == orderNumber.DbNormalizeNumber() && v.Index == videoConferenceIndex).FirstOrDefaultAsync();

            if (videoConference == null)
            {
                if (jitsiConfig.Value.IsSharedService)
                {
                    logger.LogInformation($"Received recording_uploaded notification for session {request.SessionId} that appears to be from foreign video conference");
                    return;
                }
                throw new ApiException(ErrorCodes.VideoconferenceDataByRecordingSessionNotFound, $"Video conference data with session id {request.SessionId} not found");
            }

            if (!isCurrentVideoconferenceRoom)
                logger.LogInformation($"Received recording_uploaded notification for order {orderNumber} index {videoConferenceIndex} that is not active videoconference");

            var httpClient = httpClientFactory.CreateClient(this.GetType().FullName);
            var stream = await httpClient.GetStreamAsync(request.Data.PreAuthenticatedLink);

            DateTimeOffset start = DateTimeOffset.FromUnixTimeMilliseconds(request.Data.StartTimestamp);
            DateTimeOffset end = DateTimeOffset.FromUnixTimeMilliseconds(request.Data.EndTimestamp);

            // Only one of EncryptedRecordingStorageId or RecordingStorageId is set per upload,
            // depending on whether external storage is configured.
            if (externalBlobStorage.IsConfigured())
            {
                videoConference.EncryptedRecordingStorageId = System.Guid.NewGuid();
                await externalBlobStorage.PutAsync(BlobStorageFolders.VideoConferenceRecordings, videoConference.EncryptedRecordingStorageId.Value, stream);
            }
            else
            {
                videoConference.RecordingStorageId = System.Guid.NewGuid();
                using (var outputStream = await blobStorage.OpenWriteAsync(BlobStorageFolders.VideoConferenceRecordings, videoConference.RecordingStorageId.Value))
                    stream.CopyTo(outputStream);
            }

            videoConference.RecordingStartDate = start;
            videoConference.RecordingEndDate = end;

            // Subtitles always go to the local blob storage, even when the recording went to
            // external storage.
            videoConference.SubtitlesStorageId = System.Guid.NewGuid();

            // The culture context makes the "G" date format below use the default culture.
            using (generalConfig.Value.GetDefaultCultureInfo().CreateContext())
            using (var outputStream = await blobStorage.OpenWriteAsync(BlobStorageFolders.VideoConferenceRecordingSubtitles, videoConference.SubtitlesStorageId.Value))
            using (var writer = new StreamWriter(outputStream, Encoding.UTF8))
            {
                writer.Write("WEBVTT\n\n");

                TimeSpan second = TimeSpan.FromSeconds(1);
                // Writes one cue per whole second over [start, end). For example, a 2500 ms
                // recording gives cues 0–1, 1–2 and 2–3 s, so the last cue may run past the end.
                // If end is not after start, only the header is written.
                for (DateTimeOffset cur = start; cur < end; cur = cur.Add(second))
                {
                    var curLocalTime = EngineUtil.ConvertToDefaultTimeZone(cur, generalConfig.Value);
                    var relativeOffset = cur - start;
                    // Each cue shows the wall-clock time in the default time zone. %z prints just
                    // the offset hours, with no leading zero.
                    writer.Write($"{relativeOffset:hh\\:mm\\:ss}.000 --> {relativeOffset.Add(second):hh\\:mm\\:ss}.000\n{curLocalTime:G} GMT{curLocalTime:%z}\n\n");
                }
            }

            // Only the active conference completes the order step and sends notifications. An
            // older conference only has its recording and subtitle ids saved.
            if (isCurrentVideoconferenceRoom)
            {
                (var notification1, var notification2) = await OnResourceCompletedAsync(order);

                await UpdateAndSaveOrderAsync(order);

                // Agora sim, faz o enqueue já tendo certeza de que foi salva a notificação
                notification1?.Enqueue(jobScheduler);
                notification2?.Enqueue(jobScheduler);
            }
            else
            {
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Returns either the CSR with its public key digest and a null response, or default values
        /// with a failure response. Callers must check the response first. A pre-uploaded CSR
        /// cannot be replaced by a new one.
        /// </summary>
        private async Task<(Csr csr, string publicKeyDigest, StartCertificateIssuingResponse response)> DetermineOrAlterCsrAsync(Order order, string csr, string csrFileName)
        {
            Csr csrObject;

            if (order.CsrPreUploaded)
            {
                if (!string.IsNullOrEmpty(csr))
                    throw new ApiException(ErrorCodes.StartCertificateIssuing_OrderCsrAlreadyPreUploaded, "The CSR is already set for this order and cannot be overriden");

                csrObject = await GetCsrAsync(order);
            }
            else
            {
                // CSR is mandatory when creating the order manually
                if (string.IsNullOrEmpty(csr))
                    throw new ApiException(ErrorCodes.StartCertificateIssuing_CsrNotGiven, "The CSR is required");

                try
                {
                    // Decodifica o CSR e salva a entidade relativa
                    csrObject = await decodeAndSaveCsrAsync(order, csr, csrFileName, $"given upon issuance of order {order.Number}", false);
                }
                catch (ApiException ex) when (!string.IsNullOrEmpty(csrFileName) && ex.ErrorCode == Api.ErrorCodes.StartCertificateIssuing_CsrInvalid)
                {
                    return (default, default, new StartCertificateIssuingResponse
                    {
                        Failure = StartCertificateIssuingFailures.CsrInvalid
                    });
                }
                catch (BadCsrSizeApiException ex) when (!string.IsNullOrEmpty(csrFileName))
                {
                    return (default, default, new StartCertificateIssuingResponse
                    {
                        Failure = StartCertificateIssuingFailures.BadCsrSize,
                        BadKeySizeInfo = ex.ToModel()
                    });
                }
            }

            // The digest is the hex of the hash of the subject public key's encoding.
            var publicKeyDigest = Util.ConvertToHexString(Constants.PublicKeyDigestAlgorithm.ComputeHash(csrObject.SubjectPublicKey.GetEncodedValue()));
            return (csrObject, publicKeyDigest, null);
        }

#if BRAZIL_CSR_REASONS // another version's reasons (Order.BrazilOrder, audit fields, agent IP lists, mailer): nothing calls it; ComputeConfirmationRequirementAsync (OrderService.ConfirmationRequirement) is the one used
        /// <summary>
        /// Reasons are added in this order: minor, poor man, then Serpro CNPJ flags in the order
        /// returned. Unknown flags are ignored, and a repeated flag adds its reason twice.
        /// </summary>
        private async Task<List<ConfirmationRequirementReasons>> DetermineBrazilCsrConfirmationRequirementReasonsAsync(Order order)
        {
            List<Api.ConfirmationRequirementReasons> reasons = new();

            var brazilOrder = order.BrazilOrder;

            bool isPersonMinor = brazilOrder.CertificateCpfData.IsMinor;
            bool isPoorMan = await serproService.IsPoorManAsync(brazilOrder.CertificateCpfData.Number);


            if (isPersonMinor)
                reasons.Add(Api.ConfirmationRequirementReasons.IsMinor);

            if (isPoorMan)
                reasons.Add(Api.ConfirmationRequirementReasons.IsPoorMan);


            // The CNPJ consulted is the order's own organization identifier.
            string cnpj = order.Holder.OrganizationIdentifier;

            var cnpjSerproResult = await serproService.ConsultCnpjAsync(cnpj);

            foreach (var serproFlag in cnpjSerproResult.Pessoa.FlagsInclusao)
            {
                switch (serproFlag)
                {
                    case "COIN":
                        reasons.Add(Api.ConfirmationRequirementReasons.IsCoinEnterprise);
                        break;
                    case "OUSEG":
                        reasons.Add(Api.ConfirmationRequirementReasons.IsOilAndGasEnterprise);
                        break;
                    case "INSS80":
                        reasons.Add(Api.ConfirmationRequirementReasons.IsInss80Enterprise);
                        break;
                    case "ZFM":
                        reasons.Add(Api.ConfirmationRequirementReasons.IsZfmEnterprise);
                        break;
                    case "REDZ":
                        reasons.Add(Api.ConfirmationRequirementReasons.IsRedzEnterprise);
                        break;
                    case "COCG":
                        reasons.Add(Api.ConfirmationRequirementReasons.IsCocgEnterprise);
                        break;
                    case "SCPP":
                        reasons.Add(Api.ConfirmationRequirementReasons.IsScppEnterprise);
                        break;
                    case "SREC":
                        reasons.Add(Api.ConfirmationRequirementReasons.IsSrecEnterprise);
                        break;
                }
            }


            decimal cnpjClockDiffThreshold = connectionString.SerproCnpjClockDiffThreshold;

            // AgentId must have a value, or .Value throws. The agent must have at least one IP,
            // checked only after both Serpro queries have run.
            RegistrationAgent agent = await agentRepository.SelectByIdAsync(currentUser.AgentId.Value);

            if(agent.IpList == null || agent.IpList.Count == 0)
                throw new ApiException(ErrorCodes.FailedToObtainAgentIp, $"Could not obtain IP for agent /{agent.Id}");

            Api.Serpro.CnpjV2Response cnpjResultAdapted = BrazilOrdersAdapter.SerproResultToCnpjV2Response(cnpjSerproResult);
            // The audit id is the SHA-256 hex of the anonymized response, while the resource
            // stored under it is the adapted response itself.
            string digest = Util.ConvertToHexString(Util.HashSHA256(Util.AnonymizeCnpjV2Response(cnpjResultAdapted)));
            await auditAdapter.AddResource(digest, cnpjResultAdapted);
            order.BrazilOrder.AuditCnpjId = digest;
            order.AuditFields.Add(new AuditField("AuditCnpjId", digest, AuditLogNames.StartCertificateIssuing));

            // Difference in seconds between the query time Serpro reports and the current UTC
            // time.
            decimal cnpjClockDiff = Util.ComputeDecimalTimeDifferenceSeconds(cnpjSerproResult.DataHoraConsulta, DateTime.UtcNow);

            // A threshold of zero or less disables the check. Exceeding it only sends an email and
            // does not fail the order.
            if (cnpjClockDiffThreshold > 0 && cnpjClockDiff > cnpjClockDiffThreshold)
            {
                var message = $@"Tempo de resposta da consulta de CNPJ ({cnpj}) acima do limiar estabelecido da agência ({agent.Name}, id={agent.Id}).
                            Diferença encontrada: {cnpjClockDiff}
                            Limiar: {cnpjClockDiffThreshold}";

                await mailer.SendAsync("[Melsano] SERPRO clock adjusment over threshold", message, null, null, null, null);
            }

            return reasons;
        }
#endif
	}
}
