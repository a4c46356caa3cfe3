/*
 * Instruction settings with a Version number that stays 1 unless set otherwise.
 */
namespace Melsano.TelreTo.Site.Classes.Bio.Settings
{
    public class BioSessionInstructionsSettingsJson : BioSessionInstructionsSettings
    {
        public int Version { get; set; } = 1;
    }
}
