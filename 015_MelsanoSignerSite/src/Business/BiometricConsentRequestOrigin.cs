namespace Melsano.Signer.Site.Business;

/// <summary>
/// Where a biometric consent answer came from (written from BiometricConsentService): the client
/// address, the signed-in user when there is one, and whether it came through an action ticket.
/// </summary>
public record BiometricConsentRequestOrigin(string IpAddress, Guid? LoggedUserId, bool ByTicket);
