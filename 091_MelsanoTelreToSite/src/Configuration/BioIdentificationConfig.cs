/*
 * Switches identification on for the instance and sets its subscription defaults.
 */
namespace Melsano.TelreTo.Site.Configuration;

public class BioIdentificationConfig
{
	public bool Enabled { get; set; }
	public bool DefaultEnabledOnSubscriptions { get; set; }
	public bool DefaultEnrollmentIdentifyDuplicates { get; set; }
}
