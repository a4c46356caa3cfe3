/*
 * Request with a required list of email strings, also checked by the EmailAddressList attribute.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api.Attributes;

namespace Melsano.Signer.Api.Notifications
{
	public class EmailListNotificationRequest
	{
		[Required]
		[EmailAddressList]
		public List<string> Emails { get; set; }
	}
}
