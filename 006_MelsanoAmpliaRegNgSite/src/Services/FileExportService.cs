/*
 * Hands out temporary download links for generated files. ExportFileAsync stores the bytes in the
 * Temp blob folder under a new Guid. It then packs the blob id, content type, file name and expiry
 * into a JSON ticket, protects it with Data Protection and returns it in the exported-files
 * endpoint URL. GetFileStreamAsync reverses this: it unprotects and deserializes the ticket,
 * rejects it once expired and opens the blob. The ticket carries all the state, so the service
 * keeps nothing between the two calls.
 */
using Melsano.Spa.Engine.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.Commons.BlobStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services;

public class FileExportService
{
  public FileExportService(IOptions<AppGeneralConfig> appConfig, BlobStorage blobStorage, IDataProtectionProvider dataProtectionProvider)
  {
    this.appConfig = appConfig;
    this.blobStorage = blobStorage;
    // The protector is created on first use. Its purpose string must match between export and
    // download, which both use this field.
    this.dataProtector = new Lazy<IDataProtector>(() => dataProtectionProvider.CreateProtector(DataProtectionPurposes.ExportedFileTicketProtection));
  }

  public async Task<string> ExportFileAsync(byte[] content, string contentType, string fileName)
  {
    var blobId = Guid.NewGuid();
    await blobStorage.PutAsync(BlobStorageFolders.Temp, blobId, content);

    var ticketObj = new ExportedFileTicket
    {
      BlobId = blobId,
      ContentType = contentType,
      FileName = fileName,
      ExpiresOn = DateTimeOffset.Now + appConfig.Value.ExportedFileTicketValidity,
    };
    // The string overload of Protect returns base64url text, so the ticket can be placed in the
    // query string without further encoding.
    var ticket = dataProtector.Value.Protect(ticketObj.Serialize());

    return $"/api/exported-files?ticket={ticket}";
  }

  public async Task<(Stream stream, string contentType, string fileName)> GetFileStreamAsync(string ticket)
  {
    // A ticket that fails to unprotect is reported as an API error with the bad-ticket code.
    var unprotectedTicket = dataProtector.Value.UnprotectExternal(
      ticket, 
      Api.ErrorCodes.BadExportedFileTicket, 
      "Bad exported file ticket"
    );
    var ticketObj = ExportedFileTicket.Deserialize(unprotectedTicket);
    // The expiry is checked on each request, so a ticket can be used any number of times until it
    // expires.
    if (DateTimeOffset.Now >= ticketObj.ExpiresOn)
      throw new ApiException(Api.ErrorCodes.ExportedFileTicketExpired, $"This exported file ticket has expired on {ticketObj.ExpiresOn}");

    Stream stream;
    stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, ticketObj.BlobId);
    return (stream, ticketObj.ContentType, ticketObj.FileName);
  }

  private readonly IOptions<AppGeneralConfig> appConfig;
  private readonly BlobStorage blobStorage;
  private readonly Lazy<IDataProtector> dataProtector;

  /// <summary>
  /// Short JSON names keep the protected ticket, and so the URL, shorter. Only ExpiresOnUtcTicks is
  /// serialized. Reading it back rebuilds ExpiresOn with a zero offset: the same instant, with the
  /// original offset lost.
  /// </summary>
  private class ExportedFileTicket
  {
    [JsonProperty("bid")]
    public Guid BlobId { get; set; }
    [JsonProperty("cty")]
    public string ContentType { get; set; }
    [JsonProperty("fln")]
    public string FileName { get; set; }
    [JsonProperty("exp")]
    public long ExpiresOnUtcTicks 
    {
      get => ExpiresOn.UtcTicks;
      set => ExpiresOn = new DateTimeOffset(value, TimeSpan.Zero);
    }
    [JsonIgnore]
    public DateTimeOffset ExpiresOn { get; set; }

    public string Serialize() => JsonConvert.SerializeObject(this);
    public static ExportedFileTicket Deserialize(string s) => JsonConvert.DeserializeObject<ExportedFileTicket>(s);
  }
}
