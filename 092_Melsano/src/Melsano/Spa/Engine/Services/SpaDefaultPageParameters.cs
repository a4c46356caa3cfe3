namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Values put into the SPA's default page (index.html) for one request, by placeholder name.
/// </summary>
public class SpaDefaultPageParameters
{
    public Dictionary<string, string> Values { get; } = new();

    /// <summary>Meta tags added to the page head (EXTRA_HEAD_TAGS).</summary>
    public List<MetaTagDefinition> ExtraMetaTags { get; } = new();
}

/// <summary>
/// A &lt;meta name="..." content="..."&gt; tag of the SPA default page.
/// </summary>
public class MetaTagDefinition
{
    public MetaTagDefinition(string name, string content)
    {
        Name = name;
        Content = content;
    }

    public string Name { get; }
    public string Content { get; }
}
