/*
 * Holds the CORS policy name that must match the name the SDK files controller enables.
 */
namespace Melsano.FaceTec.Engine
{
    public static class FaceTecEngineConstants
    {
        public const string StaticFilesPolicy = "FaceTecStaticFilesPolicy";
    }
}
