using Melsano.DataAnnotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Melsano.Signer.Api
{
    /// <summary>
    /// All is zero, so an unset report type equals All.
    /// </summary>
    public enum UsersReportTypes
    {
        All,
        Admin,
        Organizations,
        // Members the site uses that this version lacked (appended).
        InstanceAdmins,
        OrganizationsUsers
    }
}
