/*
 * Credential payload holding a session token, which it emits as one text item tagged SessionToken.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Credentials;

public class SessionTokenCredentialValue : CredentialValue
{

	[JsonIgnore]
	public string SessionToken { get; set; }

	/// <summary>
	/// Value is built fresh on each read from SessionToken, so a later change to the property shows
	/// up in the next encoding.
	/// </summary>
	public override List<KmipObject> Value
	{
		get
		{
			List<KmipObject> value = new()
			{
				new KmipTextStringItem(KmipTags.SessionToken, SessionToken)
			};

			return value;
		}
	}

	public SessionTokenCredentialValue(string sessionToken) :
		base()
	{
		SessionToken = sessionToken;
	}

}
