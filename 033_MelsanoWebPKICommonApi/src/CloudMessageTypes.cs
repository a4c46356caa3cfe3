/*
 * Kinds of cloud message; zero, the default value, is Unknown.
 */
namespace Melsano.WebPki.CommonApi
{
    public enum CloudMessageTypes
    {
        Unknown = 0,
        Request = 1,
        Sync = 2,
        Error = 3
    }
}
