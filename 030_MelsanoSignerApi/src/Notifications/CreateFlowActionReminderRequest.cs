/*
 * Request naming a document and a flow action; both ids are nullable so Required can reject an
 * omitted one.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Notifications
{
	public class CreateFlowActionReminderRequest
	{
		[Required]
		public Guid? DocumentId { get; set; }
		[Required]
		public Guid? FlowActionId { get; set; }
	}
}
