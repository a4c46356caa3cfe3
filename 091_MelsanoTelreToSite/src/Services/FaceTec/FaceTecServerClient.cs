/*
 * Sends typed request objects to a remote face-processing server through an injected HTTP client
 * and returns the typed responses. Each method makes one POST to a fixed endpoint name, passes the
 * caller's cancellation token through, and returns the result as it comes back. The stored client
 * is the only shared state, and the methods may be called in any order.
 */
using System;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Microsoft.Extensions.Logging;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using System.Threading;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

namespace Melsano.TelreTo.Site.Services.FaceTec;

public class FaceTecServerClient
{
	public FaceTecServerClient(IFaceTecHttpClient httpClient)
	{
		m_client = httpClient;
	}

	public async Task<FaceTecMatch3d2dFacePortraitResponse> ProcessMatch3d2dAsync(FaceTecServerMatch3d2dFacePortraitRequest request, CancellationToken cancellationToken = default(CancellationToken))
	{
		// Any error from the call surfaces from ApiPostAsync, because this method adds no handling
		// of its own.
		var resp = await m_client.ApiPostAsync<FaceTecMatch3d2dFacePortraitResponse>("match-3d-2d-face-portrait", request, cancellationToken);

		return resp;
	}

	/// <summary>
	/// The request and response types match ProcessMatch3d2dAsync; only the endpoint name differs,
	/// so callers can switch between the two without changing data.
	/// </summary>
	public async Task<FaceTecMatch3d2dFacePortraitResponse> ProcessMatch3d2dLowQualityAsync(FaceTecServerMatch3d2dFacePortraitRequest request, CancellationToken cancellationToken = default(CancellationToken))
	{
		var resp = await m_client.ApiPostAsync<FaceTecMatch3d2dFacePortraitResponse>("match-3d-2d-face-portrait-low-quality", request, cancellationToken);

		return resp;
	}

	public async Task<FaceTecMatch2d2dResponse> ProcessMatch2d2dAsync(FaceTecMatch2d2dRequest request, CancellationToken cancellationToken = default(CancellationToken))
	{
		var resp = await m_client.ApiPostAsync<FaceTecMatch2d2dResponse>("match-2d-2d", request, cancellationToken);

		return resp;
	}

	/// <summary>
	/// This is the low-quality counterpart of ProcessMatch2d2dAsync, with the same request and
	/// response types.
	/// </summary>
	public async Task<FaceTecMatch2d2dResponse> ProcessMatch2d2dLowQualityAsync(FaceTecMatch2d2dRequest request, CancellationToken cancellationToken = default(CancellationToken))
	{
		var resp = await m_client.ApiPostAsync<FaceTecMatch2d2dResponse>("match-2d-2d-low-quality", request, cancellationToken);

		return resp;
	}

	public async Task<FaceTecLiveness2dResponse> ProcessLiveness2dAsync(FaceTecLiveness2dRequest request, CancellationToken cancellationToken = default(CancellationToken))
	{
		var resp = await m_client.ApiPostAsync<FaceTecLiveness2dResponse>("liveness-2d", request, cancellationToken);

		return resp;
	}

	public async Task<FaceTecServerExportFaceMapResponse> ExportFaceMapAsync(FaceTecServerExportFaceMapRequest request, CancellationToken cancellationToken = default(CancellationToken))
	{
		var resp = await m_client.ApiPostAsync<FaceTecServerExportFaceMapResponse>("export-3d-facemap", request, cancellationToken);

		return resp;
	}

	/// <summary>
	/// This is the only method that posts to the general "process-request" endpoint, using the
	/// session request and response types.
	/// </summary>
	public async Task<FaceTecV10ServerSessionResponse> ProcessV10RequestAsync(FaceTecV10ServerSessionRequest request, CancellationToken cancellationToken = default(CancellationToken))
	{
		var resp = await m_client.ApiPostAsync<FaceTecV10ServerSessionResponse>("process-request", request, cancellationToken);

		return resp;
	}

	/// <summary>
	/// Every method uses this client; it is assigned only in the constructor.
	/// </summary>
	IFaceTecHttpClient m_client;
}
