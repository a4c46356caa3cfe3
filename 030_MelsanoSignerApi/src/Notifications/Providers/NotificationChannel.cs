/*
 * Lists the notification channels, SMS and email, each tagged with a three-letter code.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Melsano.DataAnnotations;
namespace Melsano.Signer.Api.Notifications.Providers
{
	public enum NotificationChannel
	{
		[Code("SMS")] Sms,
		[Code("EML")] Email
	}
}
