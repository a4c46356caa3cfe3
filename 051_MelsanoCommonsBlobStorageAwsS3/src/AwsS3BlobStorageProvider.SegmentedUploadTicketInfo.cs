/*
 * Packs a multipart upload's folder, blob name and S3 upload id into a ticket string and back:
 * ToTicket serializes the object to JSON, encodes it as UTF-8 and converts it to a Base64 URL
 * string, and FromTicket reverses these steps.
 */
using System.Text;
using Newtonsoft.Json;

namespace Melsano.Commons.BlobStorage.AwsS3
{
    internal partial class AwsS3BlobStorageProvider
    {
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
                var tokenBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
                return BlobUtil.ConvertToBase64UrlString(tokenBytes);
            }

            public static string CreateTicket(string folder, string blobName, string uploadId)
            {
                return new SegmentedUploadTicketInfo(folder, blobName, uploadId).ToTicket();
            }

            /// <summary>
            /// With no parameterless constructor, the JSON is bound through the three-argument one,
            /// whose parameter names match the property names.
            /// </summary>
            public static SegmentedUploadTicketInfo FromTicket(string ticket)
            {
                var base64Bytes = BlobUtil.ConvertFromBase64UrlString(ticket);
                return JsonConvert.DeserializeObject<SegmentedUploadTicketInfo>(Encoding.UTF8.GetString(base64Bytes));
            }
        }
    }
}
