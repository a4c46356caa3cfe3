/*
 * CMS content types numbered from zero, so a default value means Data.
 */
namespace Melsano.WebPki.CommonApi
{
    public enum CmsContentTypes
    {
        Data = 0,
        SignedData = 1,
        EnvelopedData = 2,
        DigestedData = 3,
        EncryptedData = 4,
        AuthenticatedData = 5,
        TstInfo = 6
    }

}
