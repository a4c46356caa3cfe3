using System;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// The helpers of Util that read entities (registration agents, orders).
/// </summary>
public static partial class Util {
	/// <summary>
	/// Agents authenticate first with their certificate when agent certificates are enabled, and
	/// with their biometric enrollment otherwise.
	/// </summary>
	public static bool HasCompletedInitialAuthentication(RegistrationAgent registrationAgent, bool agentCertificateEnabled) =>
		agentCertificateEnabled ? registrationAgent.CertificateApproved : registrationAgent.EnrollmentApproved;

	private static string siteLink(string siteUrl, string path) => siteUrl.TrimEnd('/') + "/" + path;

	/// <summary>
	/// The holder's page to join the active video conference of the order, with the access ticket.
	/// </summary>
	public static string GetOrderVideoConferenceJoinLink(string siteUrl, Order order, string ticket) =>
		siteLink(siteUrl, $"video-conference/{Uri.EscapeDataString(order.Number)}/{Uri.EscapeDataString(order.GetActiveVideoConferenceNumber())}?ticket={Uri.EscapeDataString(ticket)}");

	/// <summary>
	/// The holder's page to join the active video conference after an OTP, with the OTP session state.
	/// </summary>
	public static string GetOrderVideoconferenceOtpJoinLink(string siteUrl, Order order, string state, bool identification = false) =>
		siteLink(siteUrl, $"video-conference/{Uri.EscapeDataString(order.Number)}/otp?state={Uri.EscapeDataString(state)}" + (identification ? "&identification=true" : ""));

	/// <summary>
	/// The holder's video identification page, with the issuer session state.
	/// </summary>
	public static string GetOrderVideoIdentificationLink(string siteUrl, string state) =>
		siteLink(siteUrl, $"video-identification?state={Uri.EscapeDataString(state)}");

	/// <summary>
	/// The holder's pre-validation page, with the OTP session state.
	/// </summary>
	public static string GetPreValidationLink(string siteUrl, string state) =>
		siteLink(siteUrl, $"pre-validation?state={Uri.EscapeDataString(state)}");
}
