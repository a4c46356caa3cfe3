/*
 * Base for KMIP credential structures: subclasses set CredentialType and CredentialValue, and
 * Value turns them into the two children of a Credential structure.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Credentials;

public abstract class Credential : KmipStructureItem<KmipObject>
{

	[JsonIgnore]
	public KmipCredentialTypes CredentialType { get; internal set; }

	[JsonIgnore]
	public CredentialValue CredentialValue { get; set; }

	/// <summary>
	/// Value is rebuilt from the two properties on every read, so items added to the returned list
	/// are lost. Change the properties instead.
	/// </summary>
	public override List<KmipObject> Value
	{
		get
		{
			List<KmipObject> value = new()
			{
				new KmipEnumerationItem(KmipTags.CredentialType, CredentialType),
				CredentialValue
			};

			return value;
		}
	}

	public Credential() :
		base(KmipTags.Credential)
	{ }

}
