/*
 * Extends the webhook settings with one AcceptOnError flag for the file validation API.
 */
namespace Melsano.TelreTo.Site.Classes;

public class FileValidationApiSettings : WebhookSettings
{
    public bool AcceptOnError { get; set; }
}
