/*
 * Generic role list that ApplicationData, the invite types and EngineUserData require as the base
 * of TAuthorizationData.
 */
using System.Collections.Generic;

namespace Melsano.Spa.Api.Authorization 
{
    public class EngineAuthorizationData<TRoles>
    {
        public IEnumerable<TRoles> Roles { get; set; }
    }
}
