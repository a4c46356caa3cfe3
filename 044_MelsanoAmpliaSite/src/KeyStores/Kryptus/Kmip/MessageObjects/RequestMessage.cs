/*
 * Top-level KMIP request: the header followed by the batch items, with the header's batch count
 * matched to the item list on every read of Value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

public class RequestMessage : KmipStructureItem<KmipObject>
{

	[JsonIgnore]
	public RequestHeader RequestHeader { get; } = new();

	[JsonIgnore]
	public List<RequestBatchItem> BatchItems { get; } = new();

	public override List<KmipObject> Value
	{
		get
		{
			// Reading Value updates the header as a side effect: with three batch items the header
			// reports 3, and Value holds four children.
			RequestHeader.BatchCount = BatchItems.Count;

			List<KmipObject> value = new()
			{
				RequestHeader
			};

			value.AddRange(BatchItems);

			return value;
		}
	}

	public RequestMessage() :
		base(KmipTags.RequestMessage)
	{ }

}
