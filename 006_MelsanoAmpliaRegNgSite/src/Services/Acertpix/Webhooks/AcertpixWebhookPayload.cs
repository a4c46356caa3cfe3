using Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;

namespace Melsano.AmpliaRegNg.Site.Services.Acertpix.Webhooks.Models;

/// <summary>
/// What Acertpix posts when an analysis ends; the site also keeps it as the validation's data.
/// </summary>
public class AcertpixWebhookPayload
{
    public AnaliseResponse Analise { get; set; }
    public AcertpixServiceTypes Produto { get; set; }
}
