/*
 * Names the flow combinations an application can use, each tagged with a readable Description and
 * a short Code string. Numbering starts at 1, so the default value 0 matches no member.
 */
using Grant.Id.Api.Attributes;
using System.ComponentModel;

namespace Grant.Id.Api
{
    public enum ApplicationType
    {
        /// <summary>
        /// Later members count up from here, so ResourceOwnerPasswordAndClientCredentials ends at
        /// 9.
        /// </summary>
        [Description("Implicit flow")]
        [Code("I")]
        Implicit = 1,

        [Description("Implicit flow with Client Credentials")]
        [Code("ICC")]
        ImplicitAndClientCredentials,

        [Description("Code flow")]
        [Code("C")]
        Code,

        [Description("Code flow with Client Credentials")]
        [Code("CCC")]
        CodeAndClientCredentials,

        [Description("Hybrid flow")]
        [Code("H")]
        Hybrid,

        [Description("Hybrid flow with Client Credentials")]
        [Code("HCC")]
        HybridAndClientCredentials,

        [Description("Client Credentials")]
        [Code("CC")]
        ClientCredentials,

        [Description("Resource Owner Password")]
        [Code("RP")]
        ResourceOwnerPassword,

        [Description("Resource Owner Password with Client Credentials")]
        [Code("RPCC")]
        ResourceOwnerPasswordAndClientCredentials
    }
}
