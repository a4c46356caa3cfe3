/*
 * Request to add an observer: a required participant user and an optional notification language.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Observers
{
	public class ObserverCreateModel
	{
		[Required]
		public ParticipantUserModel User { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }
    }
}
