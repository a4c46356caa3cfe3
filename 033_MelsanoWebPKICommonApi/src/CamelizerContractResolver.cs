namespace Melsano.WebPki.CommonApi {

    /// <summary>
    /// The camel-casing contract resolver of CommonUtil.JsonSerializerSettings: 014's
    /// CustomCamelCasePropertyNamesContractResolver (compiled here) under the name the common API uses.
    /// </summary>
    internal class CamelizerContractResolver : Melsano.WebPKI.API.CustomCamelCasePropertyNamesContractResolver {
    }
}
