/*
 * Wraps a list of Permissions values in one response object.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Users
{
    public class PermissionsDescriptionResponse
    {
        public List<Permissions> Permissions { get; set; }
    }
}
