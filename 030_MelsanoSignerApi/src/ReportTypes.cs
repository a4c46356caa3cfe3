using Melsano.DataAnnotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Melsano.Signer.Api
{
    /// <summary>
    /// Numbered from zero by declaration order; inserting a member shifts later values.
    /// </summary>
    public enum ReportTypes
    {
        CreatedDocuments,
        ConcludedDocuments,
        // Members the site uses that this version lacked (appended).
        Documents
    }
}
