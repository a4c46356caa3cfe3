using Melsano.FaceTec.Client;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// The "FaceTecAbis" section: the FaceTec server used for 1:N searches. Without an Endpoint the
/// site's own FaceTec client is used.
/// </summary>
public class FaceTecAbisConfig : FaceTecOptionsBase
{
	public bool Disabled { get; set; }
}
