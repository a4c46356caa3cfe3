/*
 * Lists the document generator variants; Standard is the zero value.
 */
namespace Melsano.Amplia.Site.Services.Documents {
    public enum DocumentGenerators {
        Standard,
        Daltalin,
    }
}
