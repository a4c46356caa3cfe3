using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services;

/// <summary>
///     Fornece funcionalidades de consulta do certificado digital do signatário na base de dados da Receita Federal do Brasil.
/// </summary>
public class RfbQueryService
{
    /// <summary>
    ///     Código indicador de resultado de consulta OK/aprovada.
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

    /// <summary>
    ///     Efetua a consulta de certificado na base de dados da Receita Federal do Brasil.
    /// </summary>
    /// <param name="cpf">
    ///     CPF do signatário.
    /// </param>
    /// <param name="birthDate">
    ///     Data de nascimento do signatário.
    /// </param>
    /// <param name="cnpj">
    ///     CNPJ da organização a qual o signatário pertence. Deve ser <code>null</code> caso não haja organização vinculada.
    /// </param>
    public async Task<RfbQueryResponse> PerformQueryAsync(string cpf, DateTime birthDate, string? cnpj = null)
    {
        // When the query is disabled, every call fails with an API error before any request is
        // sent.
        if (!rfbQueryConfig.Value.IsEnabled())
        {
            throw new ApiException(ErrorCodes.RfbQueryIsDisabled, "RfbQuery is disabled");
        }

        // An empty CNPJ counts as no organization, so only the personal query runs.
        if (string.IsNullOrEmpty(cnpj))
        {
            var queryResult = await queryPersonAsync(cpf, birthDate);

            return getResponse(queryResult, (name, response) => response.Name = name);
        }

        // The person query runs only after the organization query succeeds. The first failed
        // result is returned as it is.
        var orgResult = await queryOrganizationAsync(cnpj, cpf, birthDate);

        if (!orgResult.Success)
        {
            return getResponse(orgResult);
        }

        var personResult = await queryPersonAsync(cpf, birthDate);

        if (!personResult.Success)
        {
            return getResponse(personResult);
        }

        // Approval, failure and return code come from the organization result. The person's name
        // comes from the second query.
        var response = getResponse(orgResult, (orgName, response) => response.OrganizationName = orgName);
        response.Name = personResult.Name;
        return response;
    }

    /// <summary>
    /// The birth date is sent as ddMMyyyy, so 5 March 1990 becomes "05031990".
    /// </summary>
    private Task<QueryResult> queryPersonAsync(string cpf, DateTime birthDate)
    {
        return sendQueryAsync(new Dictionary<string, string>
        {
            [QueryParameters.CertType] = CertTypes.Personal,
            [QueryParameters.Cpf] = cpf,
            [QueryParameters.BirthDate] = birthDate.ToString("ddMMyyyy")
        });
    }

    private Task<QueryResult> queryOrganizationAsync(string cnpj, string cpf, DateTime birthDate)
    {
        return sendQueryAsync(new Dictionary<string, string>
        {
            [QueryParameters.CertType] = CertTypes.Organizational,
            [QueryParameters.Cnpj] = cnpj,
            [QueryParameters.Cpf] = cpf,
            [QueryParameters.BirthDate] = birthDate.ToString("ddMMyyyy")
        });
    }

    /// <summary>
    /// Every failure is rethrown as RfbQueryException, including a non-success HTTP status or an
    /// unparsable body.
    /// </summary>
    private async Task<QueryResult> sendQueryAsync(IEnumerable<KeyValuePair<string, string>> queryParameters)
    {
        string? rawResponse = null;

        try
        {
            var queryString = QueryString.Create(queryParameters);

            // Setting Path replaces any path in the configured endpoint. QueryString.Create
            // URL-encodes the parameter values.
            var uriBuilder = new UriBuilder(rfbQueryConfig.Value.Endpoint!)
            {
                Path = "ConsPrev.asp",
                Query = queryString.ToString()
            };

            var uri = uriBuilder.Uri;

            logger.LogDebug("Performing RFB query: '{RfbQuery}'", uri);

            var httpResponse = await httpClient.GetAsync(uri);

            // The body is read before the status check so the exception message can include what
            // the server sent.
            rawResponse = await httpResponse.Content.ReadAsStringAsync();

            logger.LogDebug("RFB query result: '{RfbQueryResult}' (HTTP status code {HttpStatusCode})", rawResponse, httpResponse.StatusCode);

            httpResponse.EnsureSuccessStatusCode();

            return QueryResult.Parse(rawResponse);
        }
        catch (Exception exception)
        {
            throw new RfbQueryException(
                "An error has occurred while performing an RFB query " +
                (rawResponse is null ? "before a response could be read" : $"after the server responded with '{rawResponse}'"),
                exception);
        }
    }

    /// <summary>
    /// The name callback runs only on success, when Parse has set Name.
    /// </summary>
    private static RfbQueryResponse getResponse(QueryResult queryResult, Action<string, RfbQueryResponse>? fillName = null)
    {
        var response = new RfbQueryResponse
        {
            Approved = queryResult.Success,
            Failure = queryResult.Failure,
            ReturnCode = queryResult.Code
        };

        if (queryResult.Success && fillName is not null)
        {
            fillName(queryResult.Name!, response);
        }

        return response;
    }

    private class QueryResult
    {
        /// <summary>
        ///     Indica se o resultado da consulta foi sucesso.
        /// </summary>
        public bool Success => Code == SuccessCode;

        /// <summary>
        ///     O código indicador de resultado da consulta.
        /// </summary>
        public string? Code { get; private set; }

        /// <summary>
        ///     O nome da pessoa consultada, se o resultado da consulta
        ///     foi sucesso (<see cref="Success"/> == <code>true</code>).
        /// </summary>
        public string? Name { get; private set; }

        /// <summary>
        ///     O motivo da falha (apenas se o resultado da consulta
        ///     não foi sucesso, ou seja, <see cref="Success"/> == <code>false</code>).
        /// </summary>
        public string? Failure { get; private set; }

        private QueryResult()
        {
        }

        /// <summary>
        /// The first two characters are the result code. The trimmed rest is the name when the code
        /// is "00", otherwise the failure reason: "00ABC " gives Code "00" and Name "ABC". A body
        /// shorter than two characters throws.
        /// </summary>
        public static QueryResult Parse(string rawResponse)
        {
            var code = rawResponse[0..2];
            var restOfResponse = rawResponse[2..^0].Trim();

            var result = new QueryResult
            {
                Code = code
            };

            if (result.Success)
            {
                result.Name = restOfResponse;
            }
            else
            {
                result.Failure = restOfResponse;
            }

            return result;
        }
    }

    private static class CertTypes
    {
        public const string Personal = "1";
        public const string Organizational = "2";
    }

    private static class QueryParameters
    {
        public const string Cpf = "CPF";
        public const string BirthDate = "DataNasc";
        public const string Cnpj = "CNPJ";
        public const string CertType = "TipoCert";
    }
}

public class RfbQueryException : Exception
{
    public RfbQueryException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
