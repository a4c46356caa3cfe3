/*
 * Identifies an observer by id and carries an email address and an optional notification language.
 */
using System;

namespace Melsano.Signer.Api.Observers
{
	public class ObserverEditModel
	{
        public Guid ObserverId { get; set; }

		public string EmailAddress { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }
    }
}
