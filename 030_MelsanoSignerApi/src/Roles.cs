using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Admin is value zero, so an unset Roles value reads as Admin.
    /// </summary>
    public enum Roles
    {
        Admin,
        Manager,
        Basic,
        Operator,
    }
}
