/*
 * Carries a registration agent's service place, role flags, allowed issuance channels,
 * confirmation and fraud options, and Brazil-specific parameters.
 */
#nullable enable
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents;

public class BaseRegistrationAgentRequest
{
	/// <summary>
	/// Service Place Guid Id
	/// </summary>
	public Guid ServicePlaceId { get; set; }
	public bool IsConfirmationAgent { get; set; }
	public bool IsValidationAgent { get; set; }
	public bool AllowPresentialIssue { get; set; }
	public bool AllowVideoConferenceIssue { get; set; }
	/// <summary>
	/// Starts null despite its non-nullable type, so callers must set it.
	/// </summary>
	public BrazilRegistrationAgentParams BrazilParams { get; set; } = null!;
	public bool ConfirmationAlwaysRequired { get; set; }
	public bool AllowCertificationAuthorityConfirmation { get; set; }
	public bool FraudPrevention { get; set; }
}
