/*
 * MRZ layouts of identification documents; TD1 is the only one, valued 1.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum IdentificationDocumentMrzFormats
    {
        TD1 = 1,
    }
}
