/*
 * Holds one switch that turns video identification on or off.
 */
namespace Melsano.AmpliaRegNg.Api.Configuration
{
    public class VideoIdentificationConfigModel
    {
        public bool Enabled { get; set; }
    }
}
