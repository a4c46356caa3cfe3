using Melsano.TelreTo.Api;
using Melsano.TelreTo.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Client
{
	/// <summary>
	/// Provides a reference to a file to be defined later.
	/// </summary>
	public class FileReference
    {
        /// <summary>
        /// Exactly one source is set per instance: service with Url, stream, path, content, or Url
        /// alone.
        /// </summary>
        private readonly ITelreToService service;
        private readonly Stream stream;
        private readonly string path;
        private readonly byte[] content;

        /// <summary>
        /// The filename of the file, including extension.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// MIME-type of this file.
        /// </summary>
        public string MimeType { get; }

        /// <summary>
        /// Length of the file in bytes.
        /// </summary>
        public long Length { get; }

        /// <summary>
        /// The token to upload the file bytes to the blob service.
        /// </summary>
        internal string BlobToken { get; }

        /// <summary>
        /// URL to be resolved. If the file is cannot be resolved, this property returns null.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// Whether an asynchronous read can be performed on this file.
        /// </summary>
        public bool CanRead { get { return service != null || Url == null; } }

        /// <summary>
        /// A missing length becomes 0, so Length is 0 for references built locally and is not the
        /// real size.
        /// </summary>
        private FileReference(
            string name = null,
            string mimeType = null,
            long? length = null,
            string url = null,
            ITelreToService service = null,
            Stream stream = null,
            string path = null,
            byte[] content = null)
        {
            Name = name;
            MimeType = mimeType;
            Length = length.GetValueOrDefault();
            Url = url;
            this.service = service;
            this.stream = stream;
            this.path = path;
            this.content = content;
        }

        /// <summary>
        /// References built from a service response can be read through the service when they have
        /// a Url.
        /// </summary>
        internal FileReference(ITelreToService service, FileReferenceModel model)
        {
            this.service = service;
            this.Name = model.Name;
            MimeType = model.MimeType;
            Length = model.Length;
            Url = model.Url;
            this.BlobToken = model.BlobToken;
        }

        /// <summary>
        /// Create the reference from a stream.
        /// </summary>
        /// <param name="stream"> The stream to reference from. </param>
        /// <param name="name"> The name of the file. </param>
        /// <param name="mimeType">
        /// The MIME type of the file. If not set, the MIME type will be obtained from <paramref name="name"/>,
        /// defaulting to <c>application/octet-stream</c> if the MIME type cannot be obtained from name.
        /// </param>
        /// <returns> A new <c>FileReference</c> object. </returns>
        public static FileReference FromStream(Stream stream, string name, string mimeType = null)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            // The stream is stored, not copied; it is read later, so it must stay open and
            // positioned until then.
            if (!stream.CanRead)
            {
                throw new ArgumentException("Cannot reference a write-only stream", nameof(stream));
            }
            var _stream = stream;
            return new FileReference(name, mimeType ?? (name != null ? HeyRed.Mime.MimeTypesMap.GetMimeType(name) : "application/octet-stream"), stream: _stream);
        }

        /// <summary>
        /// Reference from a path in the file system.
        /// </summary>
        /// <param name="path"> The path of the file. </param>
        /// <param name="name"> The name of the file. Optional, defaults to the file's nale. </param>
        /// <returns> A new <c>FileReference</c> object. </returns>
        public static FileReference FromFile(string path, string name = null)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Cannot reference an empty path", nameof(path));
            }
            // FileInfo does not require the file to exist; a missing file fails only when it is
            // opened for reading.
            return FromFile(new FileInfo(path), name);
        }
        
        /// <summary>
        /// Reference from an instance of <c>FileInfo</c> in the file system.
        /// </summary>
        /// <param name="file"> The file ref. </param>
        /// <param name="name"> The name of the file. Optional, defaults to the file's nale. </param>
        /// <returns> A new <c>FileReference</c> object. </returns>
        public static FileReference FromFile(FileInfo file, string name = null)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }
            // The full path is kept so reading does not depend on the current directory when the
            // file is opened.
            var _path = file.FullName;
            return new FileReference(
                string.IsNullOrEmpty(name) ? file.Name : name,
                HeyRed.Mime.MimeTypesMap.GetMimeType(file.FullName),
                length: default,
                path: _path
                );
        }

        /// <summary>
        /// Reference from a byte array.
        /// </summary>
        /// <param name="bytes"> The contents of the file. </param>
        /// <param name="name"> The name of the file. </param>
        /// <param name="mimeType">
        /// The MIME type of the file. If not set, the MIME type will be obtained from <paramref name="name"/>,
        /// defaulting to <c>application/octet-stream</c> if the MIME type cannot be obtained from name.
        /// </param>
        /// <returns> A new <c>FileReference</c> object. </returns>
        public static FileReference FromBytes(byte[] bytes, string name, string mimeType = null)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            // Empty arrays are rejected; the array is kept by reference, so later changes by the
            // caller show up in the upload.
            if (bytes.Length == 0)
            {
                throw new ArgumentException("Cannot reference an empty byte array", nameof(bytes));
            }
            var _content = bytes;
            return new FileReference(name, mimeType ?? (name != null ? HeyRed.Mime.MimeTypesMap.GetMimeType(name) : "application/octet-stream"), content: _content);
        }

        /// <summary>
        /// Reference from a URL to be resolved.
        /// </summary>
        /// <param name="url"> The URL that can be resolved to the file. </param>
        /// <param name="name"> The name of the file, if it cannot be obtained from the URL. </param>
        /// <param name="mimeType">
        /// The MIME type of the file. If not set, the MIME type will be obtained either from name of the file or the URL, defaulting to
        /// <c>application/octet-stream</c> if the MIME type cannot be obtained from those sources.
        /// </param>
        /// <returns> A new <c>FileReference</c> object. </returns>
        public static FileReference FromUrl(string url, string name = null, string mimeType = null)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }
            if (String.IsNullOrEmpty(url))
            {
                throw new ArgumentException("Cannot reference an empty url", nameof(url));
            }
            // Uri.TryCreate accepts both kinds so the relative case can get its own error below.
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var uri))
            {
                throw new ArgumentException("Bad url", nameof(url));
            }
            if (!uri.IsAbsoluteUri)
            {
                throw new ArgumentException("Cannot reference a relative url", nameof(url));
            }
            var _url = url;
            return new FileReference(name, mimeType, url: _url);
        }

	    /// <summary>
		/// Gets a read stream for this file. The caller is responsible for closing this stream after reading from it.
		/// </summary>
		/// <returns> A stream for reading the file. </returns>
		public async Task<Stream> OpenReadAsync(CancellationToken cancellationToken = default)
	    {
		    if (!CanRead)
		    {
			    throw new InvalidOperationException("This FileReference cannot be read");
		    }
		    // The same stream instance is returned each time, so a second read continues from the
		    // current position; the caller's stream is disposed by GetContentAsync.
		    if (stream != null)
		    {
			    return stream;
		    }
		    // The order is stream, content, path, then Url, and only one of them is set.
		    if (content != null)
		    {
			    return new MemoryStream(content);
		    }
		    if (path != null)
		    {
			    // Opens the file fresh on every call; the file must exist at this point.
			    return System.IO.File.OpenRead(path);
		    }
		    if (Url != null)
		    {
			    // Urls given by the caller with no service never reach this line, because CanRead
			    // rejects them above.
			    return await service.OpenReadAsync(Url, cancellationToken);
		    }
		    // Reached only when no source was set.
		    throw new NotImplementedException();
	    }

        /// <summary>
        /// Get the file's content as a byte array.
        /// </summary>
        /// <returns> The file's contents. </returns>
        public async Task<byte[]> GetContentAsync(CancellationToken cancellationToken = default)
        {
            // Returns the stored array itself, not a copy.
            var _content = content;
            if (_content != null) {
                return _content;
            }
            var stream = await OpenReadAsync(cancellationToken);
            try {
                return await stream.ReadToEndAsync(cancellationToken);
            } finally {
                // Disposes the stream, including a stream supplied through FromStream.
                stream?.Dispose();
            }
        }
    }
}
