/*
 * Result of starting Adss certificate issuing with AdssAuthenticationFailures, carrying an
 * agreement URL, the next State and ExpiresIn.
 */
namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class StartAdssCertificateIssuingResponse: FailableResponse<AdssAuthenticationFailures>
    {
        public string AgreementUrl { get; set; }
        public string State { get; set; }
        public int ExpiresIn { get; set; }

    }
}
