/*
 * Date display setting, exposed as AppConfigurationModel.DateTimeConfig; pattern stays null when
 * unset.
 */
namespace Melsano.Signer.Api.Settings;

public class DateTimeConfigModel
{
    public string ShortDatePattern { get; set; }
}
