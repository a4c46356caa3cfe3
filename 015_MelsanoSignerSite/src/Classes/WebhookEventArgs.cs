/*
 * Carries the fields of one webhook event and turns them into a Newtonsoft JSON string and back.
 */
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Api;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Classes;

public class WebhookEventArgs {
    /// <summary>
    /// Leaves out null and default values, so an unset Type or null id is left out of the JSON and
    /// comes back as default.
    /// </summary>
    private static readonly JsonSerializerSettings SerializerSettings = new() {
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Ignore
    };

    public WebhookTypes Type { get; set; }
    public Guid? DocumentId { get; set; }
    public Guid? FlowActionId { get; set; }
    public Guid? UserId { get; set; }
    public Guid? RuleUserId { get; set; }
    public string ArgsBlobStorageId { get; set; }
    public DocumentsDeletedAction? DeletedAction { get; set; }

    public string Serialize() {
        return JsonConvert.SerializeObject(this, SerializerSettings);
    }

    public static WebhookEventArgs Deserialize(string value) {
        // Null or empty input returns null instead of going to the parser.
        if (!string.IsNullOrEmpty(value))
            return JsonConvert.DeserializeObject<WebhookEventArgs>(value);

        return null;
    }
}
