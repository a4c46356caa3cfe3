/*
 * Pairs an extra holder file type string with a name.
 */
namespace Melsano.AmpliaRegNg.Api.HolderFileType
{
    public class ExtraHolderFileType
    {
        public string Type { get; set; }
        public string Name { get; set; }
    }
}
