using Melsano.DataAnnotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api.Webhooks
{
    /// <summary>
    /// DeletedByOrganization is zero, so an unset action equals it.
    /// </summary>
    public enum DocumentsDeletedAction
    {
        DeletedByOrganization,
        DeletedByFolder,
        DeletedByUserOrApplication,
        // Members the site uses that this version lacked (appended).
        ConcludedAndSigned,
        Delete,
        MarkedAsDeleted,
        // Members the site uses that this version lacked (appended).
        MoveDocuments
    }
}
