/*
 * Wraps the FaceTec server client for 2D-to-2D and 3D-to-2D face matches, each with a standard and
 * a low-quality variant. Every call first has the limiting service check the quota for its
 * transaction type. It then forwards the request and cancellation token to the client, and records
 * the transaction with its success flag only when the response says it was processed. The standard
 * methods take a lowQuality flag that hands the whole call to the low-quality method.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FaceTec;

public class FaceTecFaceMatchingService
{
    private readonly TransactionService _transactionService;
    private readonly FaceTecServerClient _faceTecClient;
    private readonly TransactionLimitingService _transactionLimitingService;

    public FaceTecFaceMatchingService(
        TransactionService transactionService,
        FaceTecServerClient faceTecClient,
        TransactionLimitingService transactionLimitingService
    )
    {
        _transactionService = transactionService;
        _faceTecClient = faceTecClient;
        _transactionLimitingService = transactionLimitingService;
    }

    public async Task<FaceTecMatch2d2dResponse> ProcessMatch2d2dAsync(FaceTecMatch2d2dRequest request, bool lowQuality = false, CancellationToken cancellationToken = default)
    {
        // Delegating before any limit check means a low-quality call is limited and registered
        // only under its own transaction type, never under the standard one as well.
        if (lowQuality)
        {
            return await ProcessMatch2d2dLowQualityAsync(request, cancellationToken);
        }

        // The limit check is awaited before the server call, so the request reaches FaceTec only
        // after the check for this type has completed.
        await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.FaceTecMatch2d2d);

        var response = await _faceTecClient.ProcessMatch2d2dAsync(request, cancellationToken);

        // Register the transaction
        if (response.WasProcessed)
        {
            // Unprocessed responses are not registered. A processed match is recorded whether it
            // succeeded or failed, with Success passed along.
            _transactionService.RegisterFaceTecMatch2d2d(response.Success);
        }

        return response;
    }

    public async Task<FaceTecMatch2d2dResponse> ProcessMatch2d2dLowQualityAsync(FaceTecMatch2d2dRequest request, CancellationToken cancellationToken = default)
    {
        // Uses the low-quality type, so this variant is counted against its own limit, separate
        // from standard 2D-to-2D matches.
        await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.FaceTecMatch2d2dLowQuality);

        var response = await _faceTecClient.ProcessMatch2d2dLowQualityAsync(request, cancellationToken);

        // Register the transaction
        if (response.WasProcessed)
        {
            _transactionService.RegisterFaceTecMatch2d2dLowQuality(response.Success);
        }

        return response;
    }

    public async Task<FaceTecMatch3d2dFacePortraitResponse?> ProcessMatch3d2dAsync(FaceTecServerMatch3d2dFacePortraitRequest request, bool lowQuality = false, CancellationToken cancellationToken = default)
    {
        // Same delegation as the 2D-to-2D path: the low-quality variant replaces the standard
        // limit check, call and registration.
        if (lowQuality)
        {
            return await ProcessMatch3d2dLowQualityAsync(request, cancellationToken);
        }

        await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.FaceTecMatch3d2d);

        var response = await _faceTecClient.ProcessMatch3d2dAsync(request, cancellationToken);

        if (response.WasProcessed)
        {
            _transactionService.RegisterFaceTecMatch3d2d(response.Success);
        }

        return response;
    }

    public async Task<FaceTecMatch3d2dFacePortraitResponse?> ProcessMatch3d2dLowQualityAsync(FaceTecServerMatch3d2dFacePortraitRequest request, CancellationToken cancellationToken = default)
    {
        await _transactionLimitingService.EnsureTransactionLimitNotReachedAsync(TransactionTypesV2.FaceTecMatch3d2dLowQuality);

        var response = await _faceTecClient.ProcessMatch3d2dLowQualityAsync(request, cancellationToken);

        if (response.WasProcessed)
        {
            _transactionService.RegisterFaceTecMatch3d2dLowQuality(response.Success);
        }

        return response;
    }
}
