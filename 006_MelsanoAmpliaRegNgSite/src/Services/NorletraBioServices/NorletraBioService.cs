/*
 * Connects registration agents to an external biometrics HTTP service: it enrolls their
 * fingerprints, deletes their enrollment, and checks their identity in two steps. StartVerify
 * picks one enrolled finger at random and stores it in an API session. CompleteVerifyAsync takes
 * that session, confirms the submitted capture is for the same finger, and posts it to the verify
 * endpoint. On a match it returns an encrypted, time-limited token. It records a success or
 * failure event either way and saves the database context. Each HTTP call writes its response body
 * to the debug log only when sensitive-data logging is enabled, and throws on a non-success status
 * only after that logging.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraBioServices;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services.NorletraBioServices;

public class NorletraBioService
{
    private HttpClient m_httpClient;
    private IOptions<NorletraBioServiceConfig> m_norletraBioServiceConfig;
    private IOptions<GeneralConfig> m_generalConfig;
    private ILogger<NorletraBioService> m_logger;
    private ApiSessionProvider m_apiSessionProvider;
    private Melsano.Abstractions.ITimeProvider m_timeProvider;
    private IOptions<AppGeneralConfig> m_appGeneralConfig;
    private IDataProtectionProvider m_dataProtectionProvider;
    private EntitiesRepository m_entitiesRepository;
    /// <summary>
    /// Its Agent is recorded as the actor on the authentication events written in
    /// CompleteVerifyAsync.
    /// </summary>
    private RequestContext m_requestContext;
    /// <summary>
    /// Used only to persist the events queued through the entities repository during
    /// CompleteVerifyAsync.
    /// </summary>
    private AppDbContext m_dbContext;

    public NorletraBioService(HttpClient httpClient, IOptions<NorletraBioServiceConfig> norletraBioServiceConfig, IOptions<GeneralConfig> generalConfig, ILogger<NorletraBioService> logger, ApiSessionProvider apiSessionProvider, Melsano.Abstractions.ITimeProvider timeProvider, IOptions<AppGeneralConfig> appGeneralConfig, IDataProtectionProvider dataProtectionProvider, EntitiesRepository entitiesRepository, RequestContext requestContext, AppDbContext dbContext)
    {
        m_httpClient = httpClient;
        m_norletraBioServiceConfig = norletraBioServiceConfig;
        m_generalConfig = generalConfig;
        m_logger = logger;
        m_apiSessionProvider = apiSessionProvider;
        m_timeProvider = timeProvider;
        m_appGeneralConfig = appGeneralConfig;
        m_dataProtectionProvider = dataProtectionProvider;
        m_entitiesRepository = entitiesRepository;
        m_requestContext = requestContext;
        m_dbContext = dbContext;
    }

    /// <summary>
    /// Reports a missing enrollment id or an unapproved enrollment as a failure value rather than
    /// an exception. The returned State is the session id that must come back to
    /// CompleteVerifyAsync, and BodyPart names the finger the client must capture.
    /// </summary>
    public NorletraBioServiceStartVerifyResponse StartVerify(RegistrationAgent registrationAgent)
    {
        if (string.IsNullOrEmpty(registrationAgent.EnrollmentId))
        {
            return new NorletraBioServiceStartVerifyResponse()
            {
                Failure = NorletraBioServiceStartVerifyFailures.AgentNotEnrolled
            };
        }
        if (!registrationAgent.EnrollmentApproved)
        {
            return new NorletraBioServiceStartVerifyResponse()
            {
                Failure = NorletraBioServiceStartVerifyFailures.InvalidEnrollmentStatus
            };
        }
        var fingerInfo = getRandomFinger(registrationAgent);
        // The session records both the chosen finger and the agent id; only the session id (Item2)
        // goes back to the caller.
        var sessionId = m_apiSessionProvider.CreateNorletraBioServiceStartVerifySession(fingerInfo, registrationAgent.Id).Item2;

        return new NorletraBioServiceStartVerifyResponse()
        {
            State = sessionId,
            BodyPart = fingerInfo
        };
    }

    /// <summary>
    /// Uses a cryptographic random generator for a uniform index: with 3 enrolled fingers the index
    /// is 0, 1 or 2. With an empty list the index falls back to 0.
    /// </summary>
    private BodyPartTypes getRandomFinger(RegistrationAgent registrationAgent)
    {
        var registeredFingerIndex = registrationAgent.EnrolledFingers.Count > 0 ? RandomNumberGenerator.GetInt32(registrationAgent.EnrolledFingers.Count) : 0;
        return registrationAgent.EnrolledFingers[registeredFingerIndex];
    }

    /// <summary>
    /// A capture for a different finger than the one stored in the session throws an ApiException,
    /// while a capture with an unusable status returns a failure response without contacting the
    /// service.
    /// </summary>
    public async Task<NorletraBioServiceCompleteVerifyResponse> CompleteVerifyAsync(NorletraBioServiceStartVerifySession session, RegistrationAgent registrationAgent, NorletraBioServiceCompleteVerifyRequest request)
    {
        if (request.Biometric.BodyPart != session.BodyPartType)
        {
            throw new ApiException(ErrorCodes.RegistrationAgentInvalidBodyPartType, $"Invalid body part type for agent {registrationAgent.Id}, type {session.BodyPartType} is required");
        }
        // Only Success and LowQuality captures are forwarded; any other status ends here, with no
        // event recorded and nothing saved.
        if (request.Biometric.Status != BodyPartStatus.Success && request.Biometric.Status != BodyPartStatus.LowQuality)
        {
            return new NorletraBioServiceCompleteVerifyResponse()
            {
                Failure = NorletraBioServiceCompleteVerifyFailures.InvalidBiometricStatus
            };
        }
        // Uuid carries the agent's stored EnrollmentId, and only the single submitted body part is
        // sent for comparison.
        var req = new NorletraBioServiceVerifyRequest
        {
            Uuid = registrationAgent.EnrollmentId,
            Code = registrationAgent.User.Identifier,
            BodyParts = new System.Collections.Generic.List<BodyPartData>
            {
                request.Biometric
            }
        };
        var payloadString = JsonConvert.SerializeObject(req, NorletraPSBioService.CamelSerializerSettings);
        // The relative path is resolved against the configured base URI using standard Uri rules,
        // so whether that base ends in a slash changes the final path.
        var httpRequestMsg = new HttpRequestMessage(HttpMethod.Post, new Uri(m_norletraBioServiceConfig.Value.GetAgentBiometricsEndpointUri(), "api/v2/verify"))
        {
            Content = new StringContent(payloadString, System.Text.Encoding.UTF8, "application/json")
        };
        if (m_generalConfig.Value.EnableSensitiveDataLogging)
        {
            m_logger.LogDebug("Norletra Bio Service verify agent {Id}", registrationAgent.Id);
        }
        var httpResponse = await m_httpClient.SendAsync(httpRequestMsg);
        var responseBody = await httpResponse.Content.ReadAsStringAsync();
        // The body is logged before the status check, so error responses also appear in the debug
        // log.
        if (m_generalConfig.Value.EnableSensitiveDataLogging)
        {
            m_logger.LogDebug("Norletra Bio Service verify agent {Id} response:\n{Body}", registrationAgent.Id, responseBody);
        }
        // A non-2xx status throws here, before any event is added or saved.
        httpResponse.EnsureSuccessStatusCode();

        var verifyResponse = JsonConvert.DeserializeObject<NorletraBioServiceVerifyResponse>(responseBody, NorletraPSBioService.CamelSerializerSettings);
        var response = new NorletraBioServiceCompleteVerifyResponse();

        // Any result other than Match counts as a mismatch.
        if (verifyResponse.Result != NorletraBioServiceVerifyResults.Match)
        {
            response.Failure = NorletraBioServiceCompleteVerifyFailures.BiometricMismatch;
            m_entitiesRepository.AddEvent(m_requestContext.Agent, EventTypes.RegistrationAgentBiometricAuthenticationFailure, registrationAgent, "No match");
        }
        else
        {
            // Biometria autorizada: gerar o token validado
            var authenticationToken = new BiometricToken
            {
                RegistrationAgentId = registrationAgent.Id,
                ExpiresOn = m_timeProvider.Now.Add(m_appGeneralConfig.Value.BiometricTokenExpiration)
            };
            // The serialized token is encrypted under a fixed purpose, and only a protector
            // created with that same purpose can read it back. Its expiry is the current time plus
            // the configured lifetime; for example, 10:00 plus 5 minutes gives 10:05.
            response.Token = m_dataProtectionProvider.CreateProtector(DataProtectionPurposes.BiometricAuthenticationTokenProtection).Protect(authenticationToken.Serialize());
            m_entitiesRepository.AddEvent(m_requestContext.Agent, EventTypes.RegistrationAgentBiometricAuthenticationSuccess, registrationAgent);
        }

        // Saves the event added in whichever branch ran.
        await m_dbContext.SaveChangesAsync();
        return response;
    }

    /// <summary>
    /// Sends all of the submitted biometrics, using the registration authority id as a string for
    /// ApplicationId. It returns the deserialized service response as is, including its Uuid, and
    /// writes nothing to the database.
    /// </summary>
    public async Task<NorletraBioServiceEnrollResponse> EnrollAsync(RegistrationAgent registrationAgent, EnrollRegistrationAgentRequest request)
    {
        var req = new NorletraBioServiceEnrollRequest
        {
            Code = registrationAgent.User.Identifier,
            ApplicationId = registrationAgent.RegistrationAuthorityId.ToString(),
            BodyParts = request.Biometrics
        };
        var payloadString = JsonConvert.SerializeObject(req, NorletraPSBioService.CamelSerializerSettings);
        var httpRequestMsg = new HttpRequestMessage(HttpMethod.Post, new Uri(m_norletraBioServiceConfig.Value.GetAgentBiometricsEndpointUri(), "api/v2/subject"))
        {
            Content = new StringContent(payloadString, System.Text.Encoding.UTF8, "application/json")
        };
        if (m_generalConfig.Value.EnableSensitiveDataLogging)
        {
            m_logger.LogDebug("Norletra Bio Service enroll agent {Id}", registrationAgent.Id);
        }
        var httpResponse = await m_httpClient.SendAsync(httpRequestMsg);
        var responseBody = await httpResponse.Content.ReadAsStringAsync();
        if (m_generalConfig.Value.EnableSensitiveDataLogging)
        {
            m_logger.LogDebug("Norletra Bio Service enroll agent {Id} response:\n{Body}", registrationAgent.Id, responseBody);
        }
        httpResponse.EnsureSuccessStatusCode();
        return JsonConvert.DeserializeObject<NorletraBioServiceEnrollResponse>(responseBody, NorletraPSBioService.CamelSerializerSettings);
    }

    /// <summary>
    /// Identifies the remote subject by the agent's EnrollmentId in the URL path. It returns
    /// nothing on success and throws on a non-success status.
    /// </summary>
    public async Task DeleteAsync(RegistrationAgent registrationAgent)
    {
        var httpRequestMsg = new HttpRequestMessage(HttpMethod.Delete, new Uri(m_norletraBioServiceConfig.Value.GetAgentBiometricsEndpointUri(), $"api/v2/subject/{registrationAgent.EnrollmentId}"));
        if (m_generalConfig.Value.EnableSensitiveDataLogging)
        {
            m_logger.LogDebug("Norletra Bio Service delete agent {Id}", registrationAgent.Id);
        }
        var httpResponse = await m_httpClient.SendAsync(httpRequestMsg);
        var responseBody = await httpResponse.Content.ReadAsStringAsync();
        if (m_generalConfig.Value.EnableSensitiveDataLogging)
        {
            m_logger.LogDebug("Norletra Bio Service delete agent {Id} response:\n{Body}", registrationAgent.Id, responseBody);
        }
        httpResponse.EnsureSuccessStatusCode();
    }
}
