/*
 * One search result: ContactBase fields plus origin, source id, social name, and language as both
 * a code string and a nullable enum. Identifiers starts as an empty list rather than null.
 */
using System;
using System.Collections.Generic;

using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Organizations.Contacts
{
	public class ParticipantSearchItem : ContactBase
	{
		public ContactOrigin Origin { get; set; }

		public Guid SourceId { get; set; }

        public string SocialName { get; set; }

        public string NotificationLanguageCode { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }

        public List<UserIdentifierModel> Identifiers { get; set; } = new List<UserIdentifierModel>();
    }
    
}
