/*
 * An observer as returned: its id, participant user and optional notification language.
 */
using System;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Observers
{
	public class ObserverModel
	{
		public Guid Id { get; set; }
		public ParticipantUserModel User { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }
    }
}
