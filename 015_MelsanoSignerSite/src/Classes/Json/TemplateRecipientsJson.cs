using Melsano.Signer.Api.Templates;

namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// Recipients of a template, stored as JSON (Template.TemplateRecipientsJsonStorageId).
/// </summary>
public class TemplateRecipientsJson
{
    public List<TemplateRecipientModel> Recipients { get; set; }

    public static TemplateRecipientsJson Create(List<TemplateRecipientModel> recipients) => new() { Recipients = recipients };
}
