/*
 * Calls Microsoft Graph on the one drive named in configuration. UploadItemAsync stores a stream
 * as a .docx file under a convert folder. DownloadItemAsync fetches an item's content in a
 * requested format, PDF by default. DeleteItemAsync removes an item. The Id returned by
 * UploadItemAsync is the item id the other two methods take.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Graph;

namespace Melsano.Signer.Site.Services.Graph;

public class GraphService
{
    private readonly Microsoft.Graph.GraphServiceClient graphClient;
    private readonly GraphConfig graphConfig;

    public GraphService(IOptions<GraphConfig> graphConfig, Microsoft.Graph.GraphServiceClient graphClient)
    {
        this.graphConfig = graphConfig.Value;
        this.graphClient = graphClient;
    }

    public virtual async Task<GraphUploadItemResponse> UploadItemAsync(MemoryStream fileStream, string fileName)
    {
        // The extension is always appended: "report" becomes convert/report.docx, and a name
        // already ending in .docx gets a second extension.
        var path = "convert/" + fileName + ".docx";
        var response = await graphClient
            .Drives[graphConfig.DriveId]
            .Root
            .ItemWithPath(path)
            .Content
            .PutAsync(fileStream);
        return new GraphUploadItemResponse {
            Id = response.Id,
            Name = response.Name,
            LastModifiedDateTime = response.LastModifiedDateTime
        };
    }

    public virtual async Task<MemoryStream?> DownloadItemAsync(string itemId, string format = "pdf")
    {
        var response = await graphClient.Drives[graphConfig.DriveId].Items[itemId]
            .Content.GetAsync(requestConfiguration => {
                // The format query parameter asks Graph to convert the file as it is downloaded,
                // so a .docx item comes back as PDF by default.
                requestConfiguration.QueryParameters.Format = format;
            });
        return response.ToMemoryStream();
    }

    public virtual async Task DeleteItemAsync(string itemId)
    {
        await graphClient.Drives[graphConfig.DriveId].Items[itemId].DeleteAsync();
    }
}

public class GraphUploadItemResponse
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public DateTimeOffset? LastModifiedDateTime { get; set; }
}
