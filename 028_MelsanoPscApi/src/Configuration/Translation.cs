/*
 * Holds one string each under Pt, En and Es, with no fallback between them.
 */
namespace Melsano.Psc.Api.Configuration
{
    public class Translation
    {
        public string Pt { get; set; }
        public string En { get; set; }
        public string Es { get; set; }
    }
}
