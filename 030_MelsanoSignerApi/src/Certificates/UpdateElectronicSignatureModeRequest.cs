/*
 * Request body holding the single electronic signature mode to apply.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Certificates;

public class UpdateElectronicSignatureModeRequest
{
    public UpdateElectronicSignatureModeRequest()
    {
    }

    public ElectronicSignatureModes Mode { get; set; }
}
