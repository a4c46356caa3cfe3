/*
 * Request carrying document ids for batch reminders; Required rejects a null list, though not an
 * empty one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Notifications
{
	public class CreateFlowActionBatchRemindersRequest
	{
		[Required]
		public List<Guid> DocumentIds { get; set; }
	}
}
