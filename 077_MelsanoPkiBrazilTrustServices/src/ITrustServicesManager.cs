using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Melsano.Pki.BrazilTrustServices.Models;
using Microsoft.AspNetCore.DataProtection;
using System.Collections.Concurrent;

namespace Melsano.Pki.BrazilTrustServices
{
    /// <summary>
    /// Provides discovery, authorization and session management
    /// over the configured trust services.
    /// </summary>
    public interface ITrustServicesManager
    {
        /// <summary>
        /// Gets the <see cref="TrustServiceInfo"/> for a specified <see cref="TrustServiceName"/>.
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        TrustServiceInfo GetServiceInfo(TrustServiceName service);

        /// <summary>
        /// Executes discovery over the configured trust services
        /// and verifies those who own a certificate with the CPF specified.
        /// </summary>
        /// <param name="cpf">The CPF to search (only numbers).</param>
        /// <param name="throwExceptions">Throw exceptions in case of failures</param>
        /// <returns>The task for discovery by CPF.</returns>
        Task<List<TrustServiceInfo>> DiscoverByCpfAsync(string cpf, bool throwExceptions = false);

        /// <summary>
        /// Executes discovery over the configured trust services
        /// and verifies those who own a certificate with the CNPJ specified.
        /// </summary>
        /// <param name="cnpj">The CNPJ to search (only numbers).</param>
        /// <param name="throwExceptions">Throw exceptions in case of failures</param>
        /// <returns>The task for discovery by CNPJ.</returns>
        Task<List<TrustServiceInfo>> DiscoverByCnpjAsync(string cnpj, bool throwExceptions = false);

        /// <summary>
        /// Checks if the specified trust service owns a certificate with
        /// the CPF specified.
        /// </summary>
        /// <param name="service">The service to check.</param>
        /// <param name="cpf">The CPF to search for (only numbers).</param>
        /// <returns>The task for checking by CPF.</returns>
        Task<bool> CheckByCpfAsync(TrustServiceName service, string cpf);

        /// <summary>
        /// Checks if the specified trust service owns a certificate with
        /// the CNPJ specified./// </summary>
        /// <param name="service">The service to check.</param>
        /// <param name="cnpj">The CNPJ to search for (only numbers).</param>
        /// <returns>The task for checking by CNPJ.</returns>
        Task<bool> CheckByCnpjAsync(TrustServiceName service, string cnpj);

        /// <summary>
        /// Executes discovery over the configured trust services
        /// and verifies those who own an user certificate with the
        /// CPF or CNPJ document specified.
        /// </summary>
        /// <param name="documentType">The DocumentType to search for.</param>
        /// <param name="documentValue">The document DocumentValue to search for (only numbers).</param>
        /// <param name="throwExceptions">Throw exceptions in case of failures.</param>
        /// <returns>The task for NDiscovery by document.</returns>
        Task<List<TrustServiceInfo>> DiscoverByDocumentAsync(DocumentType documentType, string documentValue, bool throwExceptions = false);

        /// <summary>
        /// Starts an authorization request for a specified trust service session type.
        /// </summary>
        /// <param name="service">The service to authorize with.</param>
        /// <param name="redirectUrl">The return url.</param>
        /// <param name="sessionType">The type of session required.</param>
        /// <param name="username">The username (CPF/CNPJ or access token alias) the session will use.</param>
        /// <param name="customState">The custom state.</param>
        /// <returns>The TrustServiceAuthParameters generated for the session optionally with the custom state.</returns>
        TrustServiceAuthParameters StartAuth(TrustServiceName service, string redirectUrl, TrustServiceSessionTypes sessionType, string username, string customState);

        /// <summary>
        /// Starts an authorization request for a specified trust service session type.
        /// </summary>
        /// <param name="service">The service to authorize with.</param>
        /// <param name="redirectUrl">The return url.</param>
        /// <param name="sessionType">The type of session required.</param>
        /// <param name="username">The username (CPF/CNPJ or access token alias) the session will use.</param>
        /// <param name="customState">The custom state.</param>
        /// <param name="lifetime">Lifetime limit.</param>
        /// <returns>The TrustServiceAuthParameters generated for the session optionally with the custom state.</returns>
        TrustServiceAuthParameters StartAuth(TrustServiceName service,
            string redirectUrl,
            TrustServiceSessionTypes sessionType = TrustServiceSessionTypes.SignatureSession,
            string username = null,
            string customState = null,
            TimeSpan? lifetime = null);

        /// <summary>
        /// Completes an authorization request for a specified trust service session type.
        /// </summary>
        /// <param name="code">The authorization code.</param>
        /// <param name="state">The state to be decrypted which originated in the initial authorization request.</param>
        /// <returns>The TrustServiceSession created with the authorization granted.</returns>
        Task<TrustServiceSession> CompleteAuthAsync(string code, string state);

        /// <summary>
        /// Makes a direct authorization request on the token endpoint
        /// providing a username and otp (one-time pin) retrieved from
        /// the device being used, with an optional lifetime limit expressed in minutes.
        /// </summary>
        /// <param name="service">The service to request access grant.</param>
        /// <param name="username">The username (CPF/CNPJ or access token alias).</param>
        /// <param name="otp">The OTP (One-Time Pin).</param>
        /// <param name="sessionType">The type of session to request.</param>
        /// <returns>A TrustServiceSession containing a session token.</returns>
        Task<TrustServiceSession> PasswordAuthorizeAsync(
            TrustServiceName service, string username, string otp, TrustServiceSessionTypes sessionType);

        /// <summary>
        /// Makes a direct authorization request on the token endpoint
        /// providing a username and otp (one-time pin) retrieved from
        /// the device being used, with an optional lifetime limit expressed in minutes.
        /// </summary>
        /// <param name="service">The service to request access grant.</param>
        /// <param name="username">The username (CPF/CNPJ or access token alias).</param>
        /// <param name="otp">The OTP (One-Time Pin).</param>
        /// <param name="sessionType">The type of session to request.</param>
        /// <param name="lifetime">Lifetime limit.</param>
        /// <returns>A TrustServiceSession containing a session token.</returns>
        Task<TrustServiceSession> PasswordAuthorizeAsync(
            TrustServiceName service, string username, string otp, 
            TrustServiceSessionTypes sessionType = TrustServiceSessionTypes.SignatureSession,
            TimeSpan? lifetime = null);

        /// <summary>
        /// Serializes de specified session as string.
        /// The result can be given as an URL to GET requests, included in HTML forms
        /// or saved as string in some storage facility.
        /// </summary>
        /// <param name="session">The trust service session.</param>
        /// <returns>The session as a string.</returns>
        string SaveSession(TrustServiceSession session);

        /// <summary>
        /// Restores a session previously serialized as string
        /// with <see cref="SaveSession(TrustServiceSession)"/>.
        /// </summary>
        /// <param name="savedSession">A string of serialized session.</param>
        /// <returns>The TrustServiceSession.</returns>
        TrustServiceSession LoadSession(string savedSession);

        /// <summary>
        /// Gets the state associated with a given encrypted state.
        /// </summary>
        /// <param name="state">The output of the auth start process.</param>
        /// <returns>The previously defined app state.</returns>
        string GetCustomState(string state);
    }

    /// <summary>
    /// Describes how a session with a trust service shall be established.
    /// </summary>
    public enum TrustServiceSessionTypes
    {
        /// <summary>
        /// A session to generate a single signature.
        /// </summary>
        SingleSignature = 1,

        /// <summary>
        /// A session to generate multiple signatures.
        /// </summary>
        MultiSignature = 2,

        /// <summary>
        /// A session to generate signatures.
        /// </summary>
        SignatureSession = 3,

        /// <summary>
        /// A session to authenticate users with certificate and retrieve
        /// their certificates. The service will return an error for
        /// signature operations.
        /// </summary>
        /// <remarks>
        /// Most services do not support this session type, therefore it is not recommended.
        /// To perform user authentication, use the <see cref="SingleSignature"/> type
        /// instead.
        /// </remarks>
        [Obsolete("Most services do not support this session type, therefore it is not recommended. To perform user authentication, use SingleSignature instead.")]
        AuthenticationSession = 4,

        /// <summary>
        /// A session to generate advanced electronic signatures (as "gov.br" issues them).
        /// </summary>
        AdvancedElectronicSignature = 5,
    }
}
