/*
 * Stored JSON data that reports its format version through GetVersion.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public interface IVersionedJsonStorageData
    {
        int GetVersion();
    }
}
