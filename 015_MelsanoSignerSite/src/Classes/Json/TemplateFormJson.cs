using Melsano.Signer.Api.Templates;

namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// A filled form of a template (field id -> value), stored as JSON.
/// </summary>
public class TemplateFormJson
{
    public Guid TemplateId { get; set; }

    public Dictionary<Guid, TemplateFieldFormData> Values { get; set; }
}
