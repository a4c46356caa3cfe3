/*
 * Finds manifest resources by the end of their name. The byte and JSON readers are built on the
 * stream lookup. Each throwing variant wraps its IfExists counterpart and turns a null result into
 * FileNotFoundException.
 */
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Reads files embedded in an assembly (by default the host application's). A file is named by the end of its
/// resource name, e.g. "Assets.logo.png" or "Templates.Invite.html".
/// </summary>
public class ResourceLoader : IResourceLoader
{
    private readonly ApplicationManager applicationManager;

    public ResourceLoader(ApplicationManager applicationManager)
    {
        this.applicationManager = applicationManager;
    }

    public Stream? GetResourceStreamIfExists(string filename, Assembly? assembly = null)
    {
        // With no assembly given, the one from ApplicationManager.AppAssembly is searched.
        assembly ??= applicationManager.AppAssembly;
        // Path separators become dots, as in resource names, and a leading dot is added. So
        // "logo.png" matches "X.Assets.logo.png" but not "X.Assets.mylogo.png".
        var suffix = "." + filename.Replace('/', '.').Replace('\\', '.');
        // Case is ignored, and an exact full name also matches. The first match in the order the
        // assembly lists its names wins, so two resources with the same ending resolve to
        // whichever comes first.
        var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) || n.Equals(filename, StringComparison.OrdinalIgnoreCase));
        return name == null ? null : assembly.GetManifestResourceStream(name);
    }

    public Stream GetResourceStream(string filename, Assembly? assembly = null)
        => GetResourceStreamIfExists(filename, assembly) ?? throw new FileNotFoundException($"Embedded resource not found: {filename}");

    public byte[]? GetFileIfExists(string filename, Assembly? assembly = null)
    {
        // The resource stream is disposed once its bytes have been copied.
        using var stream = GetResourceStreamIfExists(filename, assembly);
        if (stream == null)
        {
            return null;
        }
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }

    public byte[] GetFile(string filename, Assembly? assembly = null)
        => GetFileIfExists(filename, assembly) ?? throw new FileNotFoundException($"Embedded resource not found: {filename}");

    public JObject? GetJsonFromFileIfExists(string filename, Assembly? assembly = null)
    {
        var bytes = GetFileIfExists(filename, assembly);
        // The bytes are decoded as UTF-8. Content that is not a JSON object makes JObject.Parse
        // throw instead of returning null.
        return bytes == null ? null : JObject.Parse(System.Text.Encoding.UTF8.GetString(bytes));
    }

    public JObject GetJsonFromFile(string filename, Assembly? assembly = null)
        => GetJsonFromFileIfExists(filename, assembly) ?? throw new FileNotFoundException($"Embedded resource not found: {filename}");
}
