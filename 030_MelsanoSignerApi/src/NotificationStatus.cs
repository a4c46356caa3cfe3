using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Notification status.
/// </summary>
public enum NotificationStatus
{
	/// <summary>
	/// Notification is pending
	/// </summary>
	[Code("PND")]
	Pending,
	/// <summary>
	/// Notification sent succesfully
	/// </summary>
	[Code("SNT")]
	Sent,
	/// <summary>
	/// Notification could not be sent
	/// </summary>
	[Code("BLK")]
	Blocked,
	/// <summary>
	/// Notification is disabled.
	/// </summary>
	[Code("DIS")]
	Disabled,
	/// <summary>
	/// Notification failed.
	/// </summary>
	[Code("FAI")]
	Failed,
	// Members the site uses that this version lacked (appended).
	[Melsano.DataAnnotations.Code("ETT")]
	ErrorTryingToSend,
	[Melsano.DataAnnotations.Code("NSB")]
	NotSent_Blocked,
	[Melsano.DataAnnotations.Code("NSN")]
	NotSent_NotificationsDisabled,
	[Melsano.DataAnnotations.Code("SER")]
	SendError,
	[Melsano.DataAnnotations.Code("STP")]
	SentToProvider,
	[Melsano.DataAnnotations.Code("WAI")]
	Waiting,
	/// <summary>
	/// Not sent yet (the name the site's entity uses for Pending).
	/// </summary>
	[Code("PND")]
	PlannedToSend = Pending
}
