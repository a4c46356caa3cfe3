/*
 * Request header structure whose children come in a fixed order: protocol version, then
 * authentication, then batch count.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

public class RequestHeader : KmipStructureItem<KmipObject>
{

	/// <summary>
	/// These objects are created once and are get-only, so callers configure the version and
	/// authentication in place instead of replacing them.
	/// </summary>
	[JsonIgnore]
	public ProtocolVersion ProtocolVersion { get; } = new();

	[JsonIgnore]
	public KmipAuthentication Authentication { get; } = new();

	/// <summary>
	/// The setter is internal. RequestMessage overwrites this count from its batch item list
	/// whenever its Value is read.
	/// </summary>
	[JsonIgnore]
	public int BatchCount { get; internal set; }

	public override List<KmipObject> Value
	{
		get
		{
			List<KmipObject> value = new()
			{
				ProtocolVersion,
				Authentication,
				new KmipIntegerItem(KmipTags.BatchCount, BatchCount)
			};

			return value;
		}
	}

	public RequestHeader() :
		base(KmipTags.RequestHeader)
	{ }

}
