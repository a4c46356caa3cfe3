/*
 * One notary entry per item of NotarizeConfigModel.Notaries.
 */
namespace Melsano.Signer.Api.Settings
{
    public enum NotaryTypes
    {
        /// <summary>
        /// Zero is also the value an unset Type takes.
        /// </summary>
        None = 0,
        Cartorio24 = 1,
    }

    public class NotaryConfigModel
    {
        public NotaryTypes Type { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
    }
}
