/*
 * Pairs the Key string with its ApplicationKeyModel details in Info.
 */
namespace Melsano.AmpliaReg.Api.ApplicationKeys
{
    public class CreateApplicationKeyResponse
    {
        public string Key { get; set; }
        public ApplicationKeyModel Info { get; set; }
    }
}
