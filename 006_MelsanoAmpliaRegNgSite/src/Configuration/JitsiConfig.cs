/*
 * Holds the Jitsi connection settings and loads the RSA private key used with them. The key comes
 * from inline content or a file path and is decoded through Util.DecodePrivateKey.
 */
using System.Security.Cryptography;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site.Configuration;

public class JitsiConfig
{
    public string Domain { get; set; } = "8x8.vc";

    public string AppId { get; set; }

    public string ApiKey { get; set; }

    public string Issuer { get; set; } = "chat";

    public string PrivateKeyPath { get; set; }

    public string PrivateKeyContent { get; set; }

    public PKType? PrivateKeyType { get; set; }

    public bool IsSharedService { get; set; }

    /// <summary>
    /// Needs both AppId and ApiKey, plus at least one key source. A path alone is enough.
    /// </summary>
    public bool IsConfigured() => !string.IsNullOrEmpty(AppId) && !string.IsNullOrEmpty(ApiKey) && (!string.IsNullOrEmpty(PrivateKeyPath) || !string.IsNullOrEmpty(PrivateKeyContent));

    public RSA GetPrivateKey()
    {
        string content;

        // Inline content takes priority. When both are set, the file at PrivateKeyPath is never
        // read.
        if (!string.IsNullOrEmpty(PrivateKeyContent))
        {
            content = PrivateKeyContent;
        }
        else if (!string.IsNullOrEmpty(PrivateKeyPath))
        {
            content = File.ReadAllText(PrivateKeyPath);
        }
        else
        {
            throw new Exception("Unable to find PrivateKeyPath or PrivateKeyContent in Jitsi config");
        }

        // PrivateKeyType may be null and is passed through unchanged.
        return Util.DecodePrivateKey(content, PrivateKeyType);
    }
}
