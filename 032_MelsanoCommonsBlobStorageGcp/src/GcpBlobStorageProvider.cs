/*
 * Implements the blob storage provider on Google Cloud Storage, using the Google client library
 * for single-object calls and hand-built HTTP XML requests for segmented (multipart) uploads.
 * Object operations share one StorageClient, built lazily on first use. Most of them run inside
 * runFuncAsync, which turns a "No such object" 404 into BlobNotFoundException and other failures
 * into BlobStorageException. A segmented upload runs StartSegmentedUploadAsync, then
 * UploadSegmentAsync for each segment, then CompleteSegmentedUploadAsync. The only state carried
 * between those steps is the ticket string, which encodes the folder, blob name and upload id.
 * Both paths authenticate with a service-account credential built from the options.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Storage.V1;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Object = Google.Apis.Storage.v1.Data.Object;
using System.Text.RegularExpressions;

namespace Melsano.Commons.BlobStorage.Gcp
{
    internal class GcpBlobStorageProvider : IBlobStorageProvider
    {
        private readonly IOptions<GcpBlobStorageOptions> options;
        private readonly ILogger logger;
        private readonly IBlobStorageResourceManager resourceManager;
        private readonly IHttpClientFactory httpClientFactory;
        /// <summary>
        /// Null until initializeStorageClientAsync first builds it; every later object operation
        /// reuses the same client.
        /// </summary>
        private StorageClient storageClient;
        /// <summary>
        /// Lets one caller at a time into the creation block, so concurrent first calls build a
        /// single StorageClient.
        /// </summary>
        private readonly SemaphoreSlim initSemaphore = new SemaphoreSlim(1,1);

        /// <summary>
        /// Key under which AddGoogleCloudStorage registers this provider's factory.
        /// </summary>
        public const string ProviderType = "Gcp";

        public GcpBlobStorageProvider(IOptions<GcpBlobStorageOptions> options, ILoggerFactory loggerFactory, IBlobStorageResourceManager resourceManager, IHttpClientFactory httpClientFactory)
        {
            this.options=options;
            this.resourceManager = resourceManager;
            this.logger = loggerFactory.CreateLogger("Melsano.Spa.Engine.BlobStorage.Gcp");
            this.httpClientFactory=httpClientFactory;
        }

        /// <summary>
        /// Reports a segment length of 5242880 bytes, that is 5 × 1024 × 1024.
        /// </summary>
        public int SegmentLength { get { return 5242880; } }

        public bool CanPut { get { return true; } }

        /// <summary>
        /// Read from the options on every access, so each call uses the bucket of the options
        /// instance this provider was given.
        /// </summary>
        protected string BucketName => options.Value.BucketName;

        /// <summary>
        /// Copies within the configured bucket. It does not go through runFuncAsync, so a missing
        /// source surfaces as a plain BlobStorageException rather than BlobNotFoundException.
        /// </summary>
        public async Task CopyAsync(string sourceFolder, string sourceName, string destFolder, string destName)
        {
            try
            {
                await initializeStorageClientAsync();
                var sourceObject=BlobUtil.FormatBlobName(sourceFolder,sourceName);
                var destObject=BlobUtil.FormatBlobName(destFolder,destName);
                await storageClient.CopyObjectAsync(BucketName,sourceObject,BucketName,destObject);
            }
            catch (Exception ex)
            {
                throw new BlobStorageException($"An error has occurred while copying {sourceFolder}:{sourceName} to {destFolder}:{destName}", ex);
            }
        }

        public async Task<bool> ExistsAsync(string folder, string blobName)
        {

            await initializeStorageClientAsync();
            var objectName=BlobUtil.FormatBlobName(folder,blobName);
            // ListObjects treats objectName as a prefix, so object "x" also matches "x2". The
            // exact-name test keeps such longer names from counting. The listing is enumerated
            // synchronously.
            return storageClient.ListObjects(BucketName,objectName).Any(x => x.Name == objectName);
        }

        public async Task DeleteAsync(string folder, string blobName)
        {
            // Running inside runActionAsync maps a 404 "No such object" for this name to
            // BlobNotFoundException.
            await runActionAsync(folder, blobName, async () =>
            {
                await initializeStorageClientAsync();
                var objectName=BlobUtil.FormatBlobName(folder,blobName);
                await storageClient.DeleteObjectAsync(BucketName,objectName);
            });
        }

        public async Task DeleteIfExistsAsync(string folder, string blobName)
        {
            await runActionAsync(folder, blobName, async () =>
            {
                // Checks existence first, so deleting an absent blob does nothing. The
                // BlobStorageException that the inner DeleteAsync may throw passes through the
                // outer wrapper unchanged.
                if(await ExistsAsync(folder,blobName))
                {
                    await DeleteAsync(folder,blobName);                      
                }
            });
        }

        public async Task<BlobInfo> GetBlobInfoAsync(string folder, string blobName)
        {

            return await runFuncAsync(folder,blobName, async () =>
            {
                await initializeStorageClientAsync();
                var objectName=BlobUtil.FormatBlobName(folder,blobName);
                var blobObject = await storageClient.GetObjectAsync(BucketName,objectName);                    
                // A missing size becomes 0 here, whereas ListFolderAsync throws on a null size.
                return new BlobInfo(folder,blobName,(long)blobObject.Size.GetValueOrDefault(),parseETag(blobObject.ETag));                
            });

        }

        /// <summary>
        /// Matches a value wholly enclosed in double quotes and captures what lies between them.
        /// </summary>
        private static readonly Regex ETagRegex = new Regex("^\"(.+)\"$",RegexOptions.Compiled);

        /// <summary>
        /// Strips surrounding quotes: "\"abc\"" gives abc, an unquoted abc is returned as it is,
        /// and a null or empty ETag throws FormatException.
        /// </summary>
        private static string parseETag(string eTag)
        {
            if(String.IsNullOrEmpty(eTag))
            {
                throw new FormatException("Object has an empty ETag");
            }
            var resultMatch = ETagRegex.Match(eTag);
            if(!resultMatch.Success)
            {
                return eTag;
            }
            return resultMatch.Groups[1].Value;             
        }

        public async Task<List<BlobBasicInfo>> ListFolderAsync(string folder)
        {
            return await runFuncAsync(folder,null,async () =>
            {
                await initializeStorageClientAsync();
                var result=new List<BlobBasicInfo>();
                // Formatting the folder with an empty name gives the prefix shared by its blobs.
                // No delimiter is passed, so every object whose name starts with that prefix is
                // returned.
                var objectPrefix=BlobUtil.FormatBlobName(folder,String.Empty);
                var pagedResults = storageClient.ListObjectsAsync(BucketName,objectPrefix);
                // The async enumerator fetches further pages as it advances. The finally block
                // disposes it even when converting an entry throws.
                var pageEnumerator = pagedResults.GetAsyncEnumerator();
                try 
                {
                    while (await pageEnumerator.MoveNextAsync())
                    {
                        Object storageEntry=pageEnumerator.Current;
                        // Names are made relative by removing the lower-cased folder. A null Size
                        // throws InvalidOperationException, which runFuncAsync then wraps as
                        // BlobStorageException.
                        result.Add(new BlobInfo(folder,BlobUtil.RemoveFolderFromBlobName(folder.ToLower(),storageEntry.Name),Convert.ToInt64(storageEntry.Size ?? throw new InvalidOperationException("Expected Size property to be filled, found null instead")),parseETag(storageEntry.ETag)));
                    }
                }
                finally
                {
                    await pageEnumerator.DisposeAsync();
                }
                return result;
            });            
        }

        /// <summary>
        /// Moves within the configured bucket. Like CopyAsync it bypasses runFuncAsync, so every
        /// failure, including a missing source, is wrapped as BlobStorageException.
        /// </summary>
        public async Task MoveAsync(string sourceFolder, string sourceName, string destFolder, string destName)
        {
            try
            {
                await initializeStorageClientAsync();
                var sourceObject=BlobUtil.FormatBlobName(sourceFolder,sourceName);
                var destObject=BlobUtil.FormatBlobName(destFolder,destName);
                await storageClient.MoveObjectAsync(BucketName,sourceObject,destObject);
            }
            catch (Exception ex)
            {
                throw new BlobStorageException($"An error has occurred while moving {sourceFolder}:{sourceName} to {destFolder}:{destName}", ex);
            }
        }

        public async Task<Stream> OpenReadAsync(string folder, string blobName)
        {
            return await runFuncAsync(folder,blobName,async () =>
            {
                await initializeStorageClientAsync();
                // The whole object is downloaded into memory before the stream is returned.
                var destinationStream = new MemoryStream();
                var objectName=BlobUtil.FormatBlobName(folder,blobName);
                await storageClient.DownloadObjectAsync(BucketName, objectName, destinationStream);
                // The download leaves the position at the end; rewinding lets the caller read from
                // the first byte.
                destinationStream.Seek(0, SeekOrigin.Begin);
                return destinationStream;
            });
        }

        public async Task<Stream> OpenReadIfExistsAsync(string folder, string blobName)
        {
            return await runFuncAsync(folder,blobName,async () =>
            {         
                // An absent blob gives null instead of an exception. A blob removed between this
                // check and the read still fails inside OpenReadAsync.
                var exists = await ExistsAsync(folder,blobName);   
                if(exists)
                {
                    return await OpenReadAsync(folder,blobName);           
                }
                else
                {
                    return null;
                }                            
            });

        }

        public async Task<Stream> OpenWriteAsync(string folder, string blobName)
        {
            return await runFuncAsync<Stream>(folder,blobName,async () =>
            {

                await ExistsAsync(folder,blobName);

                // The writable stream is built by BlobOutputStream from this provider and the
                // resource manager.
                return await BlobOutputStream.CreateAsync(this, resourceManager, folder, blobName);

            });

        }

        public async Task PutAsync(string folder, string blobName, Stream inputStream)
        {
            await runActionAsync(folder,blobName,async () => 
            {
                await initializeStorageClientAsync();  
                var objectName=BlobUtil.FormatBlobName(folder,blobName);
                // No content type is passed with the upload.
                await storageClient.UploadObjectAsync(BucketName,objectName,null,inputStream);
            });
        } 

        /// <summary>
        /// One part entry parsed from a list-parts XML response.
        /// </summary>
        public class PartDetail
        {
            public int? PartNumber {get;set;}
            public string ETag {get;set;}
            public long Size {get;set;}
            public DateTime LastModified {get;set;}            
        }

        /// <summary>
        /// One page of a list-parts response. When IsTruncated is true, NextPartNumberMarker is the
        /// marker to send for the next page.
        /// </summary>
        public class ListPartsResult
        {
            public bool? IsTruncated {get;set;}
            public int? NextPartNumberMarker {get;set;}
            public List<PartDetail> Parts { get; set; } = new List<PartDetail>();
        }

        /// <summary>
        /// Fetches the parts already uploaded for an upload id with an authenticated GET on
        /// bucket/object, resolved against the HTTP client's base address, and parses the XML
        /// reply. A non-success status throws from EnsureSuccessStatusCode.
        /// </summary>
        private async Task<ListPartsResult> listPartsAsync(string bucket, string objectName, string uploadId, int? partNumberMarker)
        {
            var relativeUrl=bucket+"/"+objectName;
            var queryString = QueryString.Create("uploadId",uploadId);
            // The marker is added only for later pages; the first call passes null.
            if(partNumberMarker != null)
            {
                queryString = queryString.Add("part-number-marker",partNumberMarker.Value.ToString());
            }

            var accessToken=await getAccessTokenAsync();
            using(var client = createHttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(GcpBlobStorageConstants.BearerScheme, accessToken);
                var response = await client.GetAsync(relativeUrl+queryString.ToString());
                response.EnsureSuccessStatusCode();
                var xml = await response.Content.ReadAsStringAsync();
                var doc = XDocument.Parse(xml);
                var result = new ListPartsResult();
                var root=doc.Root;
                // Element lookups use the root's default namespace, so they match whether or not
                // the reply declares one.
                XNamespace ns=root.GetDefaultNamespace();
                // A missing IsTruncated counts as false, so the result always carries a value.
                result.IsTruncated = bool.Parse(doc.Root.Element(ns+"IsTruncated")?.Value ?? "false");
                // NextPartNumberMarker stays null when the element is absent or is not an integer.
                if(int.TryParse(doc.Root.Element(ns+"NextPartNumberMarker")?.Value, out var nextPartNumberMarker))
                {
                    result.NextPartNumberMarker=nextPartNumberMarker;
                }
                foreach(var partElement in doc.Root.Elements(ns+ "Part"))
                {
                    // Each Part must have all four child elements; a missing one throws on .Value,
                    // and the whole listing fails.
                    result.Parts.Add(new PartDetail
                    {
                        PartNumber = int.Parse(partElement.Element(ns+"PartNumber").Value),
                        ETag = partElement.Element(ns+"ETag").Value,
                        Size = long.Parse(partElement.Element(ns+"Size").Value),
                        LastModified = DateTime.Parse(partElement.Element(ns+"LastModified").Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal)                    
                    });

                }
                return result;
            }

        }

        /// <summary>
        /// Opens a multipart upload with an empty POST to bucket/object?uploads and turns the
        /// returned UploadId into a ticket. If the reply has no UploadId, the ticket carries null.
        /// </summary>
        public async Task<string> StartSegmentedUploadAsync(string folder, string blobName)
        {
            try
            {
                var objectName=BlobUtil.FormatBlobName(folder,blobName);
                var relativeUrl=BucketName+"/"+objectName+"?uploads";
                var accessToken=await getAccessTokenAsync();
                using(var client = createHttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(GcpBlobStorageConstants.BearerScheme, accessToken);
                    var response = await client.PostAsync(relativeUrl, default);
                    response.EnsureSuccessStatusCode();

                    var xml = await response.Content.ReadAsStringAsync();
                    var doc = XDocument.Parse(xml);
                    var root = doc.Root;
                    XNamespace ns = root.GetDefaultNamespace();
                    var uploadId = root?.Element(ns + "UploadId")?.Value;

                    // The ticket holds the folder, blob name and upload id, so later steps need no
                    // state from this provider instance.
                    return SegmentedUploadTicketInfo.CreateTicket(folder, blobName, uploadId);
                }
            }
            catch (Exception ex) when (!(ex is BlobStorageException))
            {
                throw new BlobStorageException($"Error starting segmented upload of blob {blobName}", ex);
            }
        }

        /// <summary>
        /// Sends one segment as a part of the upload named by the ticket. Returns the ETag from the
        /// response header, or null if there is none.
        /// </summary>
        public async Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5)
        {
            try
            {
                var ticketInfo = SegmentedUploadTicketInfo.FromTicket(ticket);

                var objectName=BlobUtil.FormatBlobName(ticketInfo.Folder,ticketInfo.BlobName);

                // Segments count from 0 and parts from 1: segment 0 is sent as partNumber 1,
                // segment 4 as partNumber 5.
                var partNumber=segmentNumber+1;


                var relativeUrl=BucketName+"/"+objectName;

                var queryString = new QueryString();
                queryString = queryString.Add("partNumber",partNumber.ToString());
                queryString = queryString.Add("uploadId",ticketInfo.UploadId);

                var accessToken=await getAccessTokenAsync();
                using(var client = createHttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(GcpBlobStorageConstants.BearerScheme, accessToken);

                    // The segment stream is sent as the request body.
                    var content=new StreamContent(segmentStream);                         
                    var response = await client.PutAsync(relativeUrl+queryString.ToString(), content);
                    response.EnsureSuccessStatusCode();
                    return response.Headers.ETag?.Tag;
                }
            }
            catch (Exception ex) when (!(ex is BlobStorageException))
            {
                throw new BlobStorageException($"Error uploading segment {segmentNumber} of blob with ticket {ticket}", ex);
            }
        }

        public async Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket)
        {
            // Only decodes the ticket; no request is made.
            var ticketInfo = SegmentedUploadTicketInfo.FromTicket(ticket);
            return await Task.FromResult( (ticketInfo.Folder, ticketInfo.BlobName) );
        }

        /// <summary>
        /// Reads back every uploaded part across all list pages, picks the ETags for segments 0 to
        /// segmentCount-1 in order, and hands them to the overload that sends the completion
        /// request.
        /// </summary>
        public async Task CompleteSegmentedUploadAsync(string ticket, int segmentCount)
        {
            try
            {
                var ticketInfo = SegmentedUploadTicketInfo.FromTicket(ticket);
                var objectName=BlobUtil.FormatBlobName(ticketInfo.Folder,ticketInfo.BlobName);
                ListPartsResult listPartsResult=null;
                var allParts = new List<PartDetail>();
                do
                {
                    // The first call passes a null marker; each later call passes the previous
                    // page's NextPartNumberMarker.
                    listPartsResult = await listPartsAsync(BucketName,objectName, ticketInfo.UploadId, listPartsResult?.NextPartNumberMarker);
                    allParts.AddRange(listPartsResult.Parts);
                } while(listPartsResult.IsTruncated ?? throw new InvalidOperationException("Expected IsTruncated property to be filled, found null instead"));

                var segmentDict = new Dictionary<int,string>();

                foreach(var part in allParts)
                {
                    // Part numbers are turned back into zero-based segment numbers. If a number
                    // appears twice, the later entry wins.
                    segmentDict[(part.PartNumber ?? throw new InvalidOperationException("Expected PartNumber property to be filled, found null instead")) - 1] = part.ETag;  
                }

                // For segmentCount 3 and parts 1, 2, 3 this yields the ETags stored under keys 0,
                // 1, 2, and parts beyond the count are left out. The sequence is lazy, so a
                // missing segment throws only when the other overload enumerates it to build its
                // XML, and that overload's catch wraps the error.
                var segmentIds = Enumerable.Range(0, segmentCount).Select(n => {
                    if(!segmentDict.TryGetValue(n, out var eTag))
                    {
                        throw new InvalidOperationException($"Segment not found on storage: {n}");
                    }
                    return eTag;
                });

                await CompleteSegmentedUploadAsync(ticket,segmentIds);

            }
            catch (Exception ex) when (!(ex is BlobStorageException))
            {
                throw new BlobStorageException($"Error completing multipart upload of blob with ticket {ticket}", ex);
            }
        }

        /// <summary>
        /// Posts the completion XML for the ticket's upload, numbering the parts from 1 in the
        /// order the ids are enumerated.
        /// </summary>
        public async Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds)
        {
            try
            {

                var ticketInfo = SegmentedUploadTicketInfo.FromTicket(ticket);
                var objectName=BlobUtil.FormatBlobName(ticketInfo.Folder,ticketInfo.BlobName);
                var relativeUrl=BucketName+"/"+objectName;
                var queryString = QueryString.Create("uploadId",ticketInfo.UploadId);
                int partNumber=1;
                // partNumber is captured and incremented as each id is read, so ids [a, b] become
                // Part 1 with ETag a and Part 2 with ETag b.
                var xml=new XElement("CompleteMultipartUpload",segmentIds.Select(id => new XElement("Part",new XElement("PartNumber",partNumber++),new XElement("ETag",id))));
                
                using(var client = createHttpClient())
                {
                    
                    var accessToken=await getAccessTokenAsync();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(GcpBlobStorageConstants.BearerScheme, accessToken);

                    var content=new StringContent(xml.ToString(), Encoding.UTF8, "application/xml");                                                  
                    var response = await client.PostAsync(relativeUrl+queryString.ToString(),content);
                    response.EnsureSuccessStatusCode();
                }                

            }
            catch (Exception ex) when (!(ex is BlobStorageException))
            {
                throw new BlobStorageException($"A storage error has occurred",ex);
            }
        }

        /// <summary>
        /// Carries the state of a segmented upload inside the ticket string.
        /// </summary>
        internal class SegmentedUploadTicketInfo
        {
            public string Folder { get; set; }
            public string BlobName { get; set; }
            public string UploadId { get; set; } 

            public SegmentedUploadTicketInfo(string folder, string blobName, string uploadId)
            {
                Folder = folder;
                BlobName = blobName;
                UploadId = uploadId;
            }

            public string ToTicket()
            {
                // The ticket is this object's JSON form, encoded as UTF-8 and then as base64url.
                return BlobUtil.ConvertToBase64UrlString(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this)));
            }

            public static string CreateTicket(string folder, string blobName, string uploadId)
            {
                return new SegmentedUploadTicketInfo(folder, blobName, uploadId).ToTicket();
            }

            public static SegmentedUploadTicketInfo FromTicket(string ticket)
            {
                // Reverses ToTicket: base64url decoding, UTF-8 text, then JSON.
                return JsonConvert.DeserializeObject<SegmentedUploadTicketInfo>(Encoding.UTF8.GetString(BlobUtil.ConvertFromBase64UrlString(ticket)));
            }

        }

        /// <summary>
        /// Builds the storage client once. The first check skips the semaphore once a client
        /// exists. The second check, made under the semaphore, stops a caller that was waiting from
        /// building a second client.
        /// </summary>
        private async Task initializeStorageClientAsync()
        {
            if(storageClient != null)
            {
                return;
            }

            await initSemaphore.WaitAsync();
            try
            {
                if(storageClient == null)
                {
                    // When StorageApiUrl is set, trailing slashes are trimmed before
                    // "/storage/v1/" is appended, so a value with or without a final slash gives
                    // the same base URI. An empty setting leaves the library's default.
                    storageClient = await new StorageClientBuilder { Credential = getGoogleCredentials(), BaseUri = String.IsNullOrEmpty(options.Value.StorageApiUrl) ? null : options.Value.StorageApiUrl.TrimEnd('/') + "/storage/v1/" }.BuildAsync();
                }
            }
            finally
            {
                initSemaphore.Release();
            }
        }

        /// <summary>
        /// Adapts an action to runFuncAsync by returning a dummy 0, so actions and functions share
        /// the same error mapping.
        /// </summary>
        private async Task runActionAsync(string folder, string blobName, Func<Task> asyncAction)
        {
            await runFuncAsync(folder,blobName,async () => 
            {
                await asyncAction();
                return 0;
            });

        }

        /// <summary>
        /// Runs the work and maps its errors. A 404 whose message or error message reads "No such
        /// object: bucket/object" for exactly this folder and name becomes BlobNotFoundException.
        /// Any other exception that is not already a BlobStorageException is wrapped as one, and
        /// BlobStorageExceptions pass through unchanged.
        /// </summary>
        private async Task<T> runFuncAsync<T>(string folder, string blobName, Func<Task<T>> asyncFunc)
        {
            try
            {
                return await asyncFunc();                
            }
            catch (GoogleApiException ex) when (ex.HttpStatusCode==HttpStatusCode.NotFound && (ex.Message == $"No such object: {BucketName}/{BlobUtil.FormatBlobName(folder,blobName)}" || ex.Error.Message == $"No such object: {BucketName}/{BlobUtil.FormatBlobName(folder,blobName)}"))
            {
                throw new BlobNotFoundException($"Blob not found -- {folder}:{blobName}",ex);
            }
            catch (Exception ex) when (!(ex is BlobStorageException))
            {
                throw new BlobStorageException($"A storage error has occurred", ex);
            }
            
        }
        
        /// <summary>
        /// Builds a fresh credential and requests an access token for the cloud-platform scope.
        /// Nothing in this class keeps the token, so every HTTP request path asks for one again.
        /// </summary>
        private async Task<string> getAccessTokenAsync()
        {
            var credentials=getGoogleCredentials().CreateScoped(GcpBlobStorageConstants.AccessTokenScope);         
            return await credentials.UnderlyingCredential.GetAccessTokenForRequestAsync();
        }

        /// <summary>
        /// The named client's base address is Google's; a StorageApiUrl setting replaces it.
        /// </summary>
        private HttpClient createHttpClient()
        {
            // The name matches the client registered by AddGoogleCloudStorage.
            var client = httpClientFactory.CreateClient(nameof(GcpBlobStorageProvider));
            if(!String.IsNullOrEmpty(options.Value.StorageApiUrl))
            {
                client.BaseAddress = new Uri(options.Value.StorageApiUrl);
            }
            return client;
        }

        /// <summary>
        /// Creates a service-account credential from the options' client email, project id, key id
        /// and private key. It uses TokenServerUrl as the token endpoint when that is set, and the
        /// library's OIDC token URL otherwise.
        /// </summary>
        private GoogleCredential getGoogleCredentials()
        {
            var serviceCredentials=new ServiceAccountCredential(
                new ServiceAccountCredential.Initializer(options.Value.ClientEmail, String.IsNullOrEmpty(options.Value.TokenServerUrl) ? GoogleAuthConsts.OidcTokenUrl : options.Value.TokenServerUrl)
                {
                    ProjectId=options.Value.ProjectId,
                    KeyId=options.Value.PrivateKeyId                    
                }.FromPrivateKey(options.Value.PrivateKey)
            );
            return  GoogleCredential.FromServiceAccountCredential(serviceCredentials);
        }
    }


}
