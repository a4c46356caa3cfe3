/*
 * Key names for Rib metadata entries; the stored key strings are in Portuguese.
 */
namespace Melsano.TelreTo.Site.Services.Custom.Rib
{
    public static class RibMetadataNames
    {
        public const string Office = "cartorio";
        public const string Cns = "cns";
        public const string Validity = "validade";
    }
}
