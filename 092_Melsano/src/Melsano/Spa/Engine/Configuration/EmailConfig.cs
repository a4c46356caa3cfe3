namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// Engine settings of the "Email" section (the sender's own settings are bound by the e-mail sender).
/// </summary>
public class EmailConfig
{
    public bool Enabled { get; set; }
}
