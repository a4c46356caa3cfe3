/*
 * Holds a protocol major and minor number and presents them as a structure of two integer items,
 * major first.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

public class ProtocolVersion : KmipStructureItem<KmipIntegerItem>
{

	[JsonIgnore]
	public int Major { get; set; }


	[JsonIgnore]
	public int Minor { get; set; }

	/// <summary>
	/// Value is a new list on each read, so Major and Minor can be set at any point before
	/// encoding. Both start at 0 unless assigned.
	/// </summary>
	public override List<KmipIntegerItem> Value
	{
		get
		{
			List<KmipIntegerItem> value = new()
			{
				new KmipIntegerItem(KmipTags.ProtocolVersionMajor, Major),
				new KmipIntegerItem(KmipTags.ProtocolVersionMinor, Minor),
			};

			return value;
		}
	}

	public ProtocolVersion() :
		base(KmipTags.ProtocolVersion)
	{ }

}
