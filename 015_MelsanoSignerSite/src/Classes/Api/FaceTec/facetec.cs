/*
 * Request and response shapes for the electronic signature FaceTec exchanges: session token, 3D
 * liveness and ID scan. The liveness and ID scan types each wrap a FaceTec library message in a
 * nullable property and add an EvidencesTicket string next to it. The token response carries the
 * ticket in the same way. The token request is keyed by a FlowActionId, and the public variant is
 * keyed by a Ticket string instead.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Api.SessionToken;
using FaceTecSessionTokenResponse = Melsano.FaceTec.Api.SessionToken.FaceTecSessionTokenResponse;

namespace Melsano.Signer.Site.Classes.Api.FaceTec;

public class ElectronicSignatureFaceTecTokenRequest
{
	[Required]
	public Guid FlowActionId { get; set; }
}

/// <summary>
/// The base type comes from the alias above, so the response inherits the SessionToken namespace
/// fields and adds only the evidences ticket.
/// </summary>
public class ElectronicSignatureFaceTecTokenResponse : FaceTecSessionTokenResponse
{
	public string? EvidencesTicket { get; set; }
}

public class ElectronicSignatureLiveness3dRequest
{
	public FaceTecLiveness3dRequest? Liveness3dRequest { get; set; }

	public string? EvidencesTicket { get; set; }
}

public class ElectronicSignatureLiveness3dResponse
{
	public FaceTecLiveness3dResponse? Liveness3dResponse { get; set; }

	public string? EvidencesTicket { get; set; }
}

public class ElectronicSignatureIdScanRequest
{
	public FaceTecIdScanOnlyRequest? IdScanRequest { get; set; }

	public string? EvidencesTicket { get; set; }
}

public class ElectronicSignatureIdScanResponse
{
	public FaceTecIdScanOnlyResponse? IdScanResponse { get; set; }

	public string? EvidencesTicket { get; set; }
}

public class PublicElectronicSignatureFaceTecTokenRequest
{
	/// <summary>
	/// The attribute makes model validation reject a request with no ticket, even though the
	/// property type is nullable.
	/// </summary>
	[Required]
	public string? Ticket { get; set; }
}
