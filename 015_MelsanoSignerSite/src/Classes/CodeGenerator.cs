using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Business.Util;

/// <summary>
/// Document keys: a key may be typed or printed with punctuation (dots, dashes); it is stored and
/// looked up without it, as the key of an uploaded file is when a document is created.
/// </summary>
public static class CodeGenerator
{
    public static string Parse(string key) => key.RemovePunctuation();
}
