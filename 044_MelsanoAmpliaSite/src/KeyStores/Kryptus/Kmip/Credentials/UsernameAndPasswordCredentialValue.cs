/*
 * Credential payload holding a username and password, which it emits as two text items with the
 * username first.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Credentials;

public class UsernameAndPasswordCredentialValue : CredentialValue
{

	/// <summary>
	/// JsonIgnore stops Newtonsoft.Json from writing these properties directly. They reach the
	/// output only through the Value list.
	/// </summary>
	[JsonIgnore]
	public string Username { get; set; }

	[JsonIgnore]
	public string Password { get; set; }

	/// <summary>
	/// Value is recomputed on each read, so the returned list always reflects the current Username
	/// and Password.
	/// </summary>
	public override List<KmipObject> Value
	{
		get
		{
			List<KmipObject> value = new()
			{
				new KmipTextStringItem(KmipTags.Username, Username),
				new KmipTextStringItem(KmipTags.Password, Password)
			};

			return value;
		}
	}

	public UsernameAndPasswordCredentialValue(string username, string password) :
		base()
	{
		Username = username;
		Password = password;
	}

}
