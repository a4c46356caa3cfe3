/*
 * Unit checks of engine rules that need no site or database. They cover the default child role
 * mapper passing roles by enum name, how events are encoded as stored codes, the length cap on
 * upload streams, the upload media type settings, the method filter in front of the SPA, and the
 * claim code format. Each fact builds the object it checks directly and asserts on its return
 * value or on the error it throws.
 */
using Melsano.DataAnnotations;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Engine.Tests;

public class EngineRulesTests
{
    /// <summary>
    /// One enum serves as both the subscription role type and the root role type, so the name
    /// pass-through shows on root roles and subscription roles alike.
    /// </summary>
    public enum Roles { Admin, Viewer }

    public enum EventTypes
    {
        /// <summary>
        /// A member with a Code attribute is stored under that code. A member without one falls
        /// back to its name, as the assertion on Other shows.
        /// </summary>
        [Code("USR_CRE")]
        CreateUser = 1,
        Other,
    }

    [Fact]
    public void ChildIntegration_DefaultMapperPassesRolesByName_UnknownNamespaceRefused()
    {
        // Built with an empty mapper list, so only the default mapping is available.
        var provider = new ChildRoleMapperProvider<EngineSubscriptionModel, EngineSubscriptionAccessModel<Roles>, EngineUserModel<EngineSubscriptionAccessModel<Roles>, Roles>, CommonErrorCodes, Roles, Roles>(
            Array.Empty<IChildMapper<EngineSubscriptionModel, EngineSubscriptionAccessModel<Roles>, EngineUserModel<EngineSubscriptionAccessModel<Roles>, Roles>, Roles, Roles>>());
        var access = new EngineSubscriptionAccessModel<Roles> { SubscriptionId = Guid.NewGuid(), Roles = [Roles.Viewer] };
        var user = new EngineUserModel<EngineSubscriptionAccessModel<Roles>, Roles> { Subject = "s1", RootRoles = [Roles.Admin] };

        // A null namespace selects the default mapper. The child model carries roles as name
        // strings, so Admin comes out as "Admin".
        var child = provider.GetRequiredMapper(null!).GetChildUserModel(user, [access]);

        Assert.Equal(new[] { "Admin" }, child.RootRoles);
        Assert.Equal(new[] { "Viewer" }, child.Subscriptions.Single().Roles);
        // A namespace with no registered mapper does not fall back to the default: it is refused
        // with a NotFound ApiException.
        var ex = Assert.Throws<ApiException<CommonErrorCodes>>(() => provider.GetRequiredMapper("other-site"));
        Assert.Equal(CommonErrorCodes.NotFound, ex.ErrorCode);
    }

    [Fact]
    public void AuditEvents_StoredByCode()
    {
        Assert.Equal("USR_CRE", EnumEncoding.GetCode(EventTypes.CreateUser));
        Assert.Equal("Other", EnumEncoding.GetCode(EventTypes.Other));
        Assert.Equal(EventTypes.CreateUser, EnumEncoding.GetValue<EventTypes>("USR_CRE"));
    }

    [Fact]
    public void Upload_CappedStreamRefusesPastItsLength()
    {
        // The inner stream holds 10 bytes and the cap is 8. Asking for 16 bytes would read past
        // the cap, so Read throws and records why in Refusal.
        var capped = new LengthCappedStream(new MemoryStream(new byte[10]), 8);
        var buffer = new byte[16];
        Assert.Throws<ModelValidationException>(() => capped.Read(buffer, 0, buffer.Length));
        Assert.NotNull(capped.Refusal);
    }

    [Fact]
    public void Upload_MediaTypesAndExtensionsTheSettingsAddAreAccepted()
    {
        // Extra media types come as one string, and extension mappings as comma-separated
        // extension=type pairs.
        var mimeTypes = new MimeTypeService(Microsoft.Extensions.Options.Options.Create(new Melsano.Spa.Engine.Configuration.UploadConfig
        {
            AdditionalAllowedMimeTypes = "application/x-x509-cert", AdditionalExtensionMimeTypeMappings = "cer=application/x-x509-cert,pem=text/plain",
        }));

        Assert.True(mimeTypes.IsAllowed("application/x-x509-cert"));
        Assert.False(mimeTypes.IsAllowed("application/x-unknown"));
        // Extension matching ignores case, so root.CER fits the cer mapping.
        Assert.True(mimeTypes.IsFilenameExtensionValid("application/x-x509-cert", "root.CER"));
        Assert.True(mimeTypes.IsFilenameExtensionValid("text/plain", "root.pem"));
        // cer is mapped only to the certificate type, so it does not fit text/plain even though
        // text/plain is allowed.
        Assert.False(mimeTypes.IsFilenameExtensionValid("text/plain", "root.cer"));
    }

    [Fact]
    public async Task Spa_OnlyGetAndHeadReachIt()
    {
        var filter = new SpaMethodFilterMiddleware();
        var reached = false;
        var post = new DefaultHttpContext();
        post.Request.Method = "POST";
        post.Response.Body = new MemoryStream();
        // A POST gets 405 and the next delegate is never invoked.
        await filter.InvokeAsync(post, _ => { reached = true; return Task.CompletedTask; });
        Assert.False(reached);
        Assert.Equal(405, post.Response.StatusCode);

        var get = new DefaultHttpContext();
        get.Request.Method = "GET";
        await filter.InvokeAsync(get, _ => { reached = true; return Task.CompletedTask; });
        Assert.True(reached);
    }

    [Fact]
    public void Invites_ClaimCodeReadBackIgnoringCaseAndDashes()
    {
        var code = ClaimCode.Generate();
        Assert.Equal(10, code.Length);
        // Lowercasing the first five characters and inserting a dash still parses back to the
        // generated code, so typed input may differ in case and dashes.
        var typed = code.Substring(0, 5).ToLowerInvariant() + "-" + code.Substring(5);
        Assert.Equal(code, ClaimCode.Parse(typed));
    }
}
