/*
 * Scanner switch, exposed as AppConfigurationModel.ScannerOptions; off unless set.
 */
namespace Melsano.Signer.Api.Settings
{
    public class ScannerOptionsModel
    {
        public bool Enabled { get; set; }
    }
}
