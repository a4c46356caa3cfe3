/*
 * Extends the reminder request, keeping its two required ids, with an optional SignRuleUserId and
 * a PhoneNumber string.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Notifications
{
	public class CreateFlowActionWhatsappReminderRequest : CreateFlowActionReminderRequest
	{	
		public Guid? SignRuleUserId { get; set; }
		public string PhoneNumber { get; set; }
	}
}
