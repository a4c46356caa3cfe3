/*
 * Document search filters and a record of PDF/A conversion, with a helper that serializes objects
 * using the system serializer settings.
 */
using Melsano.PdfService.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.SearchParams;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.ClientAppApi.Documents;

public class DocumentSearchParams : PaginatedSearchByDateParams
{
    public string? Key { get; set; }
}

public class PdfAConversionMetadata
{
    public bool ConvertedToPdfA { get; set; }

    public PdfAProfiles? PdfAProfile { get; set; }
    /// <summary>
    /// A static helper that takes any object, not only this type, and runs it through JsonConvert
    /// with Util.GetSystemSerializerSettings.
    /// </summary>
    public static string Serialize(object obj) => JsonConvert.SerializeObject(obj, Util.GetSystemSerializerSettings());
}
