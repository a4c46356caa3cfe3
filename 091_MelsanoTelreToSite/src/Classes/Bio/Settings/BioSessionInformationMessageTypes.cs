/*
 * Display kinds for information messages; Paragraph is 0, so it is the default value.
 */
namespace Melsano.TelreTo.Site.Classes.Bio.Settings
{
    public enum BioSessionInformationMessageTypes
    {
        Paragraph,
        Tip,
    }
}
