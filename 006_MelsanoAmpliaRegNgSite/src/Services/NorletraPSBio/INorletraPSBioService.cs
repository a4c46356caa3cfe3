/*
 * Declares the Norletra PS Bio client. It covers biometric evaluation, CPF source lookup, order
 * operation lookup, enrollment and verification. It also covers transaction status and
 * cancellation by tcn, and a health check.
 */
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http.Json;

namespace Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;

public interface INorletraPSBioService
{
    /// <summary>
    /// This overload passes raw request bytes with their content type and returns an MVC
    /// ContentResult. The next overload takes parsed body parts and returns a typed response.
    /// </summary>
    Task<ContentResult> EvaluateBiometricsAsync(
        byte[] request,
        string contentType);

    Task<EvaluateBiometricsResponse> EvaluateBiometricsAsync(
        List<BodyPartData> bodyParts);

    Task<CpfExistsWithSourceResponse> CpfExistsWithSourceAsync(
        string cpf);

    Task<(GetOperationResponse operation, CpfExistsWithSourceResponse source)> GetOperationAsync(
        BrazilOrder order);

    Task<EnrollResponse> EnrollAsync(
        BrazilOrder order,
        BiometricsData request);

    Task<VerifyResponse> VerifyAsync(
        BrazilOrder order,
        BiometricsData request);

    Task<BiometricTransactionStatusData> GetBiometricTransactionStatusAsync(
        string tcn);

    Task CancelTransactionAsync(string tcn);

    Task EnsureHealthyAsync(CancellationToken ct);
}
