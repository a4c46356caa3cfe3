using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.AspNetCore.Http
{
    /// <summary>
    /// Extension methods sit in the Microsoft.AspNetCore.Http namespace, so any file that already
    /// imports it sees StreamFileAsync without an extra using.
    /// </summary>
    public static class FileStreamingHelper
    {
        /// <summary>
        /// Default FormOptions supply the boundary length limit and the form value count limit;
        /// options configured for the application are not read here.
        /// </summary>
        private static readonly FormOptions _defaultFormOptions = new FormOptions();

        /// <summary>
        /// Summary:
        ///     Stream Microsoft.AspNetCore.Http.HttpRequest.Body from its multipart.
        /// </summary>
        /// <param name="request">A Microsoft.AspNetCore.Http.HttpRequest request</param>
        /// <param name="targetStream"> The target stream to copy the source file content to.</param>
        /// <param name="uploadActionAsync"> The function to use to upload the stream; if null, works as streaming to file </param>
        /// <returns> A dictionary of form non-file parameters, and other parameters assigned by the upload action. </returns>
        /// <remarks> Taken from: https://github.com/dotnet/AspNetCore.Docs/blob/main/aspnetcore/mvc/models/file-uploads/samples/ </remarks>
        public static async Task<IDictionary<string, string>> StreamFileAsync(this HttpRequest request, Stream targetStream, UploadActionAsync uploadActionAsync = null)
        {
            // Only multipart bodies can be split into sections; anything else fails before a byte
            // of the body is read.
            if (!MultipartRequestHelper.IsMultipartContentType(request.ContentType))
            {
                throw new Exception($"Expected a multipart request, but got {request.ContentType}");
            }

            // Keys are added with Add, so a form field sent twice, or a field named "length" or
            // "Digest" next to a file, throws ArgumentException.
            var formDictionary = new Dictionary<string, string>();
            var boundary = MultipartRequestHelper.GetBoundary(
                MediaTypeHeaderValue.Parse(request.ContentType),
                _defaultFormOptions.MultipartBoundaryLengthLimit);

            // The reader pulls sections straight off the request body, so each section must be
            // consumed before the next is read, and the body cannot be read again afterwards.
            var reader = new MultipartReader(boundary, request.Body);
            var section = await reader.ReadNextSectionAsync();

            while (section != null)
            {
                ContentDispositionHeaderValue contentDisposition;
                // Sections without a parseable Content-Disposition header are skipped without
                // being read.
                var hasContentDispositionHeader = ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out contentDisposition);
                if (hasContentDispositionHeader)
                {
                    if (MultipartRequestHelper.HasFileContentDisposition(contentDisposition))
                    {
                        // Every file section is written to the same target stream, so two file
                        // parts end up appended one after the other.
                        if (uploadActionAsync != null)
                        {
                            // The upload action owns copying the section and may add its own
                            // entries to the form dictionary.
                            await uploadActionAsync.Invoke(section.Body, targetStream, formDictionary);
                        }
                        else
                        {
                            // Direct streaming to target, anyway
                            var blobInfo = await BlobUtil.CopyToAndComputeDigestAsync(section.Body, targetStream);
                            // Length and digest are written per file; a second file section would
                            // throw here on the duplicate keys.
                            formDictionary.Add("length", blobInfo.Length.ToString());
                            formDictionary.Add("Digest", blobInfo.Digest);
                        }
                    }
                    else if (MultipartRequestHelper.HasFormDataContentDisposition(contentDisposition))
                    {
                        // Don't limit the key name length because the multipart headers length limit is already in effect.
                        var key = HeaderUtilities.RemoveQuotes(contentDisposition.Name);
                        // The section charset picks the decoder, and a byte order mark in the
                        // value can still override it.
                        var encoding = getEncoding(section);
                        // leaveOpen keeps the section body open, so disposing the reader leaves
                        // the multipart stream usable for the next section.
                        using (var streamReader = new StreamReader(section.Body, encoding, detectEncodingFromByteOrderMarks: true, bufferSize: 1024, leaveOpen: true))
                        {
                            // The value length limit is enforced by MultipartBodyLengthLimit
                            var value = await streamReader.ReadToEndAsync();
                            //value may come as "undefined" (for example if never filled in txtBrowser)
                            if (string.Equals(value, "undefined", StringComparison.OrdinalIgnoreCase))
                            {
                                // A literal "undefined" from the client, in any letter case,
                                // becomes an empty string.
                                value = string.Empty;
                            }

                            formDictionary.Add(key.Value, value);

                            // The check runs after the add, so the exception comes on the first
                            // value past the limit and the request fails without returning partial
                            // fields.
                            if (formDictionary.Count > _defaultFormOptions.ValueCountLimit)
                            {
                                throw new InvalidDataException($"Form key count limit {_defaultFormOptions.ValueCountLimit} exceeded.");
                            }
                        }
                    }
                }

                // Non-file sections that were skipped are drained by the reader when it moves to
                // the next section.
                section = await reader.ReadNextSectionAsync();
            }

            return formDictionary;
        }

        private static System.Text.Encoding getEncoding(MultipartSection section)
        {
            // A missing or unparseable content type, and a content type with no charset, decide
            // the fallback below.
            MediaTypeHeaderValue mediaType;
            var hasMediaTypeHeader = MediaTypeHeaderValue.TryParse(section.ContentType, out mediaType);

            // UTF-7 is insecure and should not be honored. UTF-8 will succeed in most cases.
            if (!hasMediaTypeHeader || System.Text.Encoding.UTF7.Equals(mediaType.Encoding))
            {
                // UTF-8 is used whenever the section gives no usable media type or asks for UTF-7.
                return System.Text.Encoding.UTF8;
            }

            return mediaType.Encoding;
        }

        /// <summary>
        /// Handles individual file upload from a multipart request
        /// </summary>
        /// <param name="source"> The source file; the multipart upload section ready to be copied</param>
        /// <param name="destination"> The destination stream; in case the file contents goes as-is, just copy the source to the destination</param>
        /// <param name="formDictionary">The extracted form values</param>
        public delegate Task UploadActionAsync(Stream source, Stream destination, IDictionary<string, string> formDictionary);
    }
}
