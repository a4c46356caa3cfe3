// Placeholder for the string decryptor TXT("...") that PdfObjectsEncoder calls and whose code and
// table are not in the tree. It cannot decode: every call returns a marker naming the string's key,
// never its text. The DSS/VRI entry names, messages and the embedded ICC profile it stands for are
// therefore markers: DSS dictionaries are written and read under marker names, and PDF/A output
// that needs the ICC profile fails.
namespace Melsano.Pki.Pades.Valdeza
{
    internal partial class PdfObjectsEncoder
    {
        private static string TXT(string key)
        {
            return "[hidden string " + key + "]";
        }
    }
}
