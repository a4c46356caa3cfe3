/*
 * Session state for issue preparation: the order number, the chosen key media type and an ADSS
 * user id, restored from its JSON string by Deserialize.
 */
using Melsano.AmpliaRegNg.Api;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class IssuePreparationSession : ApiSession
{
    public string OrderNumber { get; set; }
	public KeyMediaTypes KeyMediaType { get; set; }
    public string AdssUserId { get; set; }

	public static IssuePreparationSession Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<IssuePreparationSession>(serialized);
	}
}
