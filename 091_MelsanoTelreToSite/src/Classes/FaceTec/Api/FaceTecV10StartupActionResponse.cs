/*
 * Extends the next-SDK-action response with a FaceTec configuration model for the client.
 */
using Melsano.TelreTo.Site.ClientAppApi.Bio;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api
{
    public class FaceTecV10StartupActionResponse : FaceTecV10NextSdkActionResponse
    {
        public FaceTecConfigModel Config { get; set; }
    }
}
