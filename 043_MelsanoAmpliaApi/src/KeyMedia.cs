namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Numbering starts at 1, so a default zero matches no media.
    /// </summary>
    public enum KeyMedia
    {
        PC = 1,
        CryptoDevice = 2,
        Mobile = 3,
        Cloud = 4
    }
}
