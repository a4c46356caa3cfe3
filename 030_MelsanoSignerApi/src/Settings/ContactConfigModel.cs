/*
 * Single switch for contacts, exposed as AppConfigurationModel.ContactConfig; false when unset.
 */
namespace Melsano.Signer.Api.Settings;

public class ContactConfigModel
{
    public bool Disabled { get; set; }
}
