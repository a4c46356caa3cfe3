using System.Collections.Generic;

namespace Melsano.Commons.SmsSender;

/// <summary>
/// Settings of one SMS service common to every provider; the provider's own options are bound from the same
/// section.
/// </summary>
public class SmsSenderOptions
{
    public string Type { get; set; }
    public bool Enabled { get; set; } = true;
    public int Priority { get; set; }
}

public class SmsSenderServicesOptions
{
    /// <summary>
    /// True when the root section configures a service of its own (the default one).
    /// </summary>
    public bool HasDefaultNamedService { get; set; }
    public List<string> NamedServices { get; set; } = new List<string>();
    /// <summary>
    /// Lets logs show numbers and contents; off by default.
    /// </summary>
    public bool EnableSensitiveDataLogging { get; set; }
}
