/*
 * Queries the RFB service over HTTP GET and turns its plain-text replies into RfbQueryResponse
 * objects. PerformQueryAsync picks either a single person query or an organization query followed
 * by a person query. Every query goes through sendQueryAsync, which builds the URL, logs the
 * request and the raw reply, and wraps any failure in RfbQueryException. QueryResult.Parse splits
 * each reply into a two-character code and a payload, and getResponse maps that onto the public
 * response.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services.Rfb;

public class RfbQueryService
{
    /// <summary>
    /// A reply counts as successful only when its first two characters equal this code.
    /// </summary>
    public const string SuccessCode = "00";
    
    private readonly IOptions<RfbQueryConfig> rfbQueryConfig;
    private readonly HttpClient httpClient;
    private readonly ILogger<RfbQueryService> logger;

    public RfbQueryService(IOptions<RfbQueryConfig> rfbQueryConfig, HttpClient httpClient, ILogger<RfbQueryService> logger)
    {
        this.rfbQueryConfig = rfbQueryConfig;
        this.httpClient = httpClient;
        this.logger = logger;
    }

    public async Task<RfbQueryResponse> PerformQueryAsync(string cpf, DateTime birthDate, string? cnpj = null)
    {
        // A disabled configuration is reported as an ApiException before any request is sent.
        if (!rfbQueryConfig.Value.IsEnabled())
            throw new ApiException(ErrorCodes.RfbQueryDisabled, "RfbQuery is disabled");

        // When no cnpj is given, only the person query runs, and on success the payload becomes
        // Name.
        if (string.IsNullOrEmpty(cnpj))
        {
            var result = await queryPersonAsync(cpf, birthDate);
            return getResponse(result, (name, response) => response.Name = name);
        }

        // The organization query runs first. If it fails, that failure is returned and the person
        // query is never sent.
        var orgResult = await queryOrganizationAsync(cnpj, cpf, birthDate);
        if (!orgResult.Success)
            return getResponse(orgResult);

        var personResult = await queryPersonAsync(cpf, birthDate);
        if (!personResult.Success)
            return getResponse(personResult);

        // The approval, code and failure text come from the organization result. Name is then
        // copied from the person result, which has already succeeded at this point.
        var response = getResponse(orgResult, (orgName, response) => response.OrganizationName = orgName);
        response.Name = personResult.Name;
        
        return response;
    }

    /// <summary>
    /// The birth date is sent as ddMMyyyy. For example, 5 March 1990 becomes "05031990".
    /// </summary>
    private Task<QueryResult> queryPersonAsync(string cpf, DateTime birthDate)
        => sendQueryAsync(new Dictionary<string, string?>
        {
            [QueryParameters.CertType] = CertTypes.Personal,
            [QueryParameters.Cpf] = cpf,
            [QueryParameters.BirthDate] = birthDate.ToString(@"ddMMyyyy"),
        });
    
    private Task<QueryResult> queryOrganizationAsync(string cnpj, string cpf, DateTime birthDate)
        => sendQueryAsync(new Dictionary<string, string?>
        {
            [QueryParameters.CertType] = CertTypes.Organizational,
            [QueryParameters.Cnpj] = cnpj,
            [QueryParameters.Cpf] = cpf,
            [QueryParameters.BirthDate] = birthDate.ToString(@"ddMMyyyy"),
        });
    
    private async Task<QueryResult> sendQueryAsync(IEnumerable<KeyValuePair<string, string?>> queryParameters)
    {
        string? rawResponse = null;

        try
        {
            // QueryString.Create URL-encodes each parameter value, so values are sent encoded
            // rather than verbatim.
            var qs = QueryString.Create(queryParameters);

            // Setting Path puts ConsPrev.asp in place of whatever path the configured Endpoint
            // has. The query string is then attached.
            var uriBuilder = new UriBuilder(rfbQueryConfig.Value.Endpoint)
            {
                Path = @"ConsPrev.asp",
                Query = qs.ToString(),
            };

            logger.LogDebug("Performing RFB query: '{RfbQuery}'", uriBuilder.Uri);
        
            var httpResponse = await httpClient.GetAsync(uriBuilder.Uri);
            // The body is read before the status check, so a non-success reply is still logged and
            // still quoted in the exception message.
            rawResponse = await httpResponse.Content.ReadAsStringAsync();
            logger.LogDebug("RFB query result: '{RfbQueryResult}' (HTTP status code {HttpStatusCode})", rawResponse, httpResponse.StatusCode);
        
            httpResponse.EnsureSuccessStatusCode();
            return QueryResult.Parse(rawResponse);
        }
        catch (Exception ex)
        {
            // Every failure is wrapped here, including HTTP errors, a bad status and parse errors.
            // The message says whether the server had replied, and quotes the reply when it had.
            throw new RfbQueryException("An error has occurred while performing an RFB query " +
                                        (rawResponse == null ? "before a response could be read" : $"after the server responded with '{rawResponse}'"), ex);
        }
    }

    /// <summary>
    /// fillName lets each caller choose which property receives the payload. It runs only on
    /// success, where Parse has set Name.
    /// </summary>
    private static RfbQueryResponse getResponse(QueryResult result, Action<string, RfbQueryResponse>? fillName = null)
    {
        var response = new RfbQueryResponse
        {
            Approved = result.Success,
            Failure = result.Failure,
            ReturnCode = result.Code,
        };

        if (result.Success) 
            fillName?.Invoke(result.Name!, response);
        
        return response;
    }
    
    private class QueryResult
    {
        /// <summary>
        /// Success is derived from Code each time it is read; it is not stored.
        /// </summary>
        public bool Success => Code == SuccessCode;
        public string Code { get; private set; }
        public string? Name { get; private set; }
        public string? Failure { get; private set; }

        /// <summary>
        /// The private constructor means instances come only from Parse.
        /// </summary>
        private QueryResult()
        {
        }

        public static QueryResult Parse(string rawResponse)
        {
            // A reply shorter than two characters throws here, and sendQueryAsync wraps that error
            // in RfbQueryException.
            var code = rawResponse[..2];
            // The trimmed remainder is either the name or the failure text. For example, "00 SOME
            // NAME" gives Code "00" and Name "SOME NAME".
            var payload = rawResponse[2..].Trim();

            var result = new QueryResult { Code = code };
            if (result.Success)
            {
                result.Name = payload;
            }
            else
            {
                result.Failure = payload;
            }

            return result;
        }
    }
    
    private static class CertTypes
    {
        public const string Personal = @"1";
        public const string Organizational = @"2";
    }

    private static class QueryParameters
    {
        public const string Cpf = @"CPF";
        public const string BirthDate = @"DataNasc";
        public const string Cnpj = @"CNPJ";
        public const string CertType = @"TipoCert";
    }
}

/// <summary>
/// Raised by sendQueryAsync for any failed query, with the original error kept as InnerException.
/// </summary>
public class RfbQueryException : Exception
{
    public RfbQueryException(string message, Exception? innerException = null) : base(message, innerException)
    {
    }
}
