/*
 * Single flag telling whether the Cloudhub configuration is enabled.
 */
namespace Melsano.Signer.Api.Settings
{
    public class CloudhubConfigModel
    {
        public bool Enabled { get; set; }
    }
}
