/*
 * Settings for calling the Zoom API. They hold a base URL that defaults to the public endpoint,
 * the account and client credentials, and the delay in minutes before a meeting status check is
 * requeued.
 */
namespace Melsano.Signer.Site.Configuration;

public class ZoomConfig
{
    public bool Enabled { get; set; }
    public string Url { get; set; } = "https://api.zoom.us";
    public int MeetingStatusRequeueTimeMinutes { get; set; } = 5;
    public string AccountId { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }

    [Obsolete("Deprecated from 01/06/2023")]
    public string JwtToken { get; set; }
}
