/*
 * Calls the Zoom REST API with server-to-server OAuth. Every request, including downloads, first
 * fetches a new access token with the app's client credentials; nothing is cached between calls.
 * sendAsync builds URLs from the configured base, attaches the bearer token and throws on failure
 * unless the status is the one the caller accepts. The public response types also rank a meeting's
 * recording files to pick one video.
 */
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// The Zoom API as MeetingService calls it (Zoom settings: Url, and the server-to-server app's AccountId,
/// ClientId and ClientSecret): a cloud-recorded meeting for a document, the meeting's recordings, a recording's file.
/// </summary>
public class ZoomService(IHttpClientFactory httpClientFactory, IOptions<ZoomConfig> zoomConfig)
{
    /// <summary>
    /// Config is read once, when the service is built.
    /// </summary>
    private readonly ZoomConfig config = zoomConfig.Value;

    public async Task<ZoomCreateMeetingResponse> GetMeetingAsync(Document document)
    {
        // The meeting is named after the document and set to record to the cloud.
        var request = new { topic = document.Name, type = 1, settings = new { auto_recording = "cloud" } };
        using var response = await sendAsync(HttpMethod.Post, "/v2/users/me/meetings", new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));
        // Only the new meeting's id is read from Zoom's reply.
        var meeting = JsonConvert.DeserializeObject<ZoomMeeting>(await response.Content.ReadAsStringAsync());
        return new ZoomCreateMeetingResponse { Id = meeting.Id };
    }

    /// <summary>
    /// The meeting's recordings, or null when Zoom holds none for it.
    /// </summary>
    public async Task<ZoomRecordingsResponse> GetMeetingRecordingsAsync(string externalMeetingId)
    {
        // 404 is passed as accepted so a meeting without recordings returns null instead of
        // throwing. The meeting id is URL-escaped.
        using var response = await sendAsync(HttpMethod.Get, $"/v2/meetings/{Uri.EscapeDataString(externalMeetingId)}/recordings", null, HttpStatusCode.NotFound);
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
        return JsonConvert.DeserializeObject<ZoomRecordingsResponse>(await response.Content.ReadAsStringAsync());
    }

    public async Task<Stream> DownloadRecordingAsync(ZoomRecordingFile recording)
    {
        // Downloads go to the file's absolute DownloadUrl, not the configured base URL. The
        // response is read headers-first and not disposed, so the returned stream streams the body
        // and belongs to the caller.
        var client = httpClientFactory.CreateClient();
        var request = new HttpRequestMessage(HttpMethod.Get, recording.DownloadUrl);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await getAccessTokenAsync());
        var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStreamAsync();
    }

    private async Task<HttpResponseMessage> sendAsync(HttpMethod method, string path, HttpContent content, HttpStatusCode? accepted = null)
    {
        var request = new HttpRequestMessage(method, config.Url.TrimEnd('/') + path) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await getAccessTokenAsync());
        var response = await httpClientFactory.CreateClient().SendAsync(request);
        // When accepted is null, any non-success status throws. A status equal to accepted is
        // returned as it is, and success codes pass either way.
        if (response.StatusCode != accepted)
        {
            response.EnsureSuccessStatusCode();
        }
        return response;
    }

    /// <summary>
    /// Server-to-server OAuth: the account's token, asked with the app's client credentials.
    /// </summary>
    private async Task<string> getAccessTokenAsync()
    {
        var request = new HttpRequestMessage(HttpMethod.Post, $"{new Uri(config.Url).GetLeftPart(UriPartial.Authority).Replace("//api.", "//")}/oauth/token?grant_type=account_credentials&account_id={Uri.EscapeDataString(config.AccountId ?? "")}");
        // Basic authentication carries "ClientId:ClientSecret" in UTF-8 and Base64.
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{config.ClientId}:{config.ClientSecret}")));
        using var response = await httpClientFactory.CreateClient().SendAsync(request);
        response.EnsureSuccessStatusCode();
        return JsonConvert.DeserializeObject<ZoomToken>(await response.Content.ReadAsStringAsync()).AccessToken;
    }

    /// <summary>
    /// Only the token field of the OAuth reply is mapped.
    /// </summary>
    private class ZoomToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }

    private class ZoomMeeting
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}

public class ZoomRecordingsResponse
{
    [JsonProperty("start_time")]
    public DateTimeOffset StartTime { get; set; }

    [JsonProperty("recording_files")]
    public List<ZoomRecordingFile> RecordingFiles { get; set; } = [];

    /// <summary>
    /// True when any file is an MP4.
    /// </summary>
    public bool HasVideoRecording => RecordingFiles.Any(f => f.IsVideo);

    /// <summary>
    /// The video with the shared screen and the speaker, else the speaker's, else any video.
    /// </summary>
    public ZoomRecordingFile PreferredRecording => RecordingFiles.Where(f => f.IsVideo)
        .OrderBy(f => f.RecordingType switch { "shared_screen_with_speaker_view" => 0, "active_speaker" => 1, _ => 2 })
        .FirstOrDefault();
}

public class ZoomRecordingFile
{
    [JsonProperty("file_type")]
    public string FileType { get; set; }

    [JsonProperty("recording_type")]
    public string RecordingType { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("download_url")]
    public string DownloadUrl { get; set; }

    public bool IsVideo => FileType == "MP4";

    /// <summary>
    /// Only a status of exactly "completed" counts.
    /// </summary>
    public bool IsCompleted => Status == "completed";
}
