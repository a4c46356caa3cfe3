using Melsano.WebPkiApp.Base.Native;

namespace Mobile.Tests;

/// <summary>
/// The phone's commands (sign a hash or data the computer sends, list and import certificates)
/// start behind the PKI SDK's restricted-product licence, whose name and content are hidden
/// strings: their placeholder is no Base64 licence, so the command host stops before any command runs.
/// </summary>
public class MobileCommandsTests
{
    [Fact]
    public void CommandHostStopsAtTheLicence()
    {
        Assert.Throws<FormatException>(() => new Commands());
    }
}
