/*
 * Wraps the SMS text settings under an Sms section.
 */
namespace Melsano.AmpliaRegNg.Site.Configuration;

public class LocalizerConfig
{
    public LocalizerSmsConfig Sms {get; set;}
}
