/*
 * Builds a SERPRO timestamp-check request for one order and prints a ready-to-run curl command
 * instead of sending the request itself. It loads the order by number and finds the holder's
 * newest ICPBQueryResult file that has both a stored source and a stored signature. It then reads
 * both blobs and serializes a CheckStampRequest whose document array is empty. The raw
 * query-result JSON is spliced into that array by text replacement. The body goes to a temp file,
 * and the printed command posts it with a token from the SERPRO service.
 */
using Melsano.Commons.BlobStorage;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Commands;
using Melsano.SerproClient;
using Melsano.SerproClient.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Text;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("get-serpro-signature-validation", "Get SERPRO validation signature")]
public class GetSerproSignatureValidationCommand : ICommand
{
    private readonly BlobStorage blobStorage;
    private readonly OrderRepository orderRepository;
    private readonly AppDbContext dbContext;
    private readonly ISerproService serproService;
    private readonly IOptions<SerproOptions> serproOptions;

    public GetSerproSignatureValidationCommand(BlobStorage blobStorage, OrderRepository orderRepository, AppDbContext dbContext, ISerproService serproService, IOptions<SerproOptions> serproOptions)
    {
        this.blobStorage = blobStorage;
        this.orderRepository = orderRepository;
        this.dbContext = dbContext;
        this.serproService = serproService;
        this.serproOptions = serproOptions;
    }

    public async Task RunAsync(List<string> args)
    {
        if (!args.Any())
            throw new ArgumentException("You must pass the order number");

        string orderNumber = args.First();

        Order order = await orderRepository.RequiredSelectSimpleByNumberAsync(orderNumber);

        if (order == null)
            throw new Exception($"Order {orderNumber} does not exists");

        // Takes the newest ICPBQueryResult file of the order's holder that has both a stored source
        // and a stored signature. The HasValue filters guarantee that the .Value reads below succeed.
        HolderFile? queryDoc = await
            dbContext.HolderFiles
                     .Include(hf => hf.Holder)
                     .Where(hf => hf.HolderId == order.HolderId && hf.TypeCode == HolderFileTypes.ICPBQueryResult.GetCode() &&
                                  hf.SourceSignatureStorageId.HasValue && hf.SourceStorageId.HasValue)
                     .OrderByDescending(hf => hf.CreationDateUtc)
                     .FirstOrDefaultAsync();

        // If a holder file of this type exists but lacks either storage id, the filter excludes
        // it, so the order is reported as having no signature.
        if (queryDoc == null)
            throw new Exception($"Order {orderNumber} does not have any serpro validation signature");

        string queryResultJson = await blobStorage.GetStringAsync(
            BlobStorageFolders.HolderFileSources,
            queryDoc.SourceStorageId!.Value
            );
        string b64Timestamp = await blobStorage.GetStringAsync(
            BlobStorageFolders.HolderFileSourceSignatures,
            queryDoc.SourceSignatureStorageId!.Value
        );

        var checkStampRequest = new CheckStampRequest()
        {
            Document = [],
            Timestamp = new Melsano.SerproClient.Api.Timestamp()
            {
                Base64 = b64Timestamp,
            },
        };

        // The replacement only matches because camel-case naming and unindented output produce
        // exactly "document":[]. If the settings change, the text is not found and the document
        // stays empty. The blob text is inserted as raw JSON rather than as a string value, so it
        // must be a valid JSON element.
        string checkStampRequestJson = JsonConvert.SerializeObject(checkStampRequest, JsonSerializerSettings)
                                                  .Replace("\"document\":[]", $"\"document\":[{queryResultJson}]");

        string authenticationToken = await serproService.GetAuthenticationTokenAsync();

        // GetTempFileName creates an empty file. It is kept after the command ends so the printed
        // curl command can read it later.
        var path = Path.GetTempFileName();
        // UTF-8 is written without a byte-order mark, so the body curl sends through --data-binary
        // starts directly with the JSON.
        File.WriteAllText(path, checkStampRequestJson, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));

        // new Uri(base, relative) resolves "checkstamp/1/check" against the endpoint. If the
        // endpoint has no trailing slash, its last path segment is replaced rather than extended.
        Console.WriteLine($"curl -k -X POST {new Uri(serproOptions.Value.GetEndpointUri(), "checkstamp/1/check")} -H \"Authorization: {authenticationToken}\" -H \"Content-Type: application/json; charset=utf-8\" --data-binary \"@{path}\"");
    }

    /// <summary>
    /// Shared serializer settings: camel-case property names, enums as their names, and dates as
    /// yyyy-MM-dd. The splice above depends on the camel-case name "document".
    /// </summary>
    private static readonly JsonSerializerSettings JsonSerializerSettings = new()
    {
        DateFormatString = "yyyy-MM-dd",
        ContractResolver = new DefaultContractResolver
        {
            NamingStrategy = new CamelCaseNamingStrategy()
        },
        Converters = new List<JsonConverter> {new StringEnumConverter()}
    };
}
