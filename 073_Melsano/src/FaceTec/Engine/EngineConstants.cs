/*
 * Holds string constants: a header policy set name, which must equal the literal in the SDK files
 * controller's attribute, and the MIME types used when serving SDK files.
 */
namespace Melsano.FaceTec.Engine
{
    class EngineConstants
    {
        public static class HeaderPolicySets
        {
            public const string FaceTecBrowserSDK = "facetec-browser-sdk";
        }

        public static class MimeTypes
        {
            public const string Png = "image/png";
            public const string Javascript = "text/javascript";
            public const string Wasm = "application/wasm";
            public const string OctetStream = "application/octet-stream";
        }
    }
}
