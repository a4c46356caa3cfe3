/*
 * Carries a single Google API key setting as a plain property.
 */
namespace Melsano.AmpliaRegNg.Api.Settings
{
    public class MapsConfigModel
    {
        #region Properties

        public string GoogleApiKey { get; set; }

        #endregion
    }
}
