/*
 * Holds one batch setting, exposed as AppConfigurationModel.BatchesConfig.
 */
namespace Melsano.Signer.Api.Settings;

public class BatchesConfigModel
{
    public bool NotifyParticipantsDefaultValue { get; set; }
}
