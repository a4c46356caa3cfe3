/*
 * Request applying one DocumentBatchActionTypes action to a list of document ids; Required rejects
 * a null list but not an empty one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Notifications
{
	public class BatchNotificationRequest
	{
		[Required]
		public List<Guid> DocumentIds { get; set; }
		[Required]
		public DocumentBatchActionTypes ActionType { get; set; }
        public bool DisablePendingActionNotifications { get; set; }
    }
}
