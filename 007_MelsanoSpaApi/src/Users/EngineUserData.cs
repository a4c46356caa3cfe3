/*
 * User data: name, email address, subject, and both ordinary and root authorization data. Every
 * member is virtual, and the generic constraints match those of ApplicationData and the invite
 * types.
 */
using Melsano.Spa.Api.Authorization;

namespace Melsano.Spa.Api.Users
{
    public class EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    {
        public virtual string Name { get; set; }
        public virtual string EmailAddress { get; set; }
        public virtual string Subject { get; set; }
        public virtual TAuthorizationData AuthorizationData { get; set; }
        public virtual TRootAuthorizationData RootAuthorizationData { get; set; }
    }
}
