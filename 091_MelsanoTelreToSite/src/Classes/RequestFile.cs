/*
 * Represents an input file given as bytes, as a token to a blob in the site storage, or as an http
 * or https URL. GetContentAsync resolves content lazily in that order and caches it in the
 * instance, so later calls reuse the loaded bytes. StoreOrReferenceAsync then persists the file
 * for the caller's key. It reuses the existing blob when the token already carries that key and
 * otherwise stores newly encrypted content.
 */
namespace Melsano.TelreTo.Site.Classes
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using Melsano.TelreTo.Api;
    using Melsano.TelreTo.Api.File;
    using NLog;
    using Melsano.TelreTo.Site.Classes.BlobStorage;

    /// <summary>
    /// The content of a file which can be found in these possible ways:
    /// * Byte content
    /// * BlobToken to Site Storage
    /// * URL (slower)
    /// </summary>
    public class RequestFile
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private byte[] _thumbprintSHA1;
        private byte[] content;
        private Token blobToken;
        private Uri url;

        /// <summary>
        /// Null until content is known, either given at creation or loaded by GetContentAsync; the
        /// SHA-1 is then computed once and cached.
        /// </summary>
        public byte[] ThumbprintSHA1IfLoaded
        {
            get
            {
                if (content == null)
                {
                    return null;
                }

                if (_thumbprintSHA1 == null)
                {
                    _thumbprintSHA1 = Melsano.Pki.DigestAlgorithm.SHA1.ComputeHash(content);
                }

                return _thumbprintSHA1;
            }
        }

        public byte[] BlobKey
        {
            get
            {
                return blobToken?.Key;
            }
        }

        private RequestFile()
        {
        }

        private RequestFile(FileModel model)
        {
            // A zero-length array counts as no content here, unlike FromContent, which keeps an
            // empty array as is.
            if (model.Content != null && model.Content.Length > 0)
            {
                this.content = model.Content;
            }

            if (!string.IsNullOrEmpty(model.BlobToken))
            {
                this.blobToken = new Token(model.BlobToken);
            }

            // Only absolute http and https URLs are accepted; relative URLs or other schemes
            // throw.
            if (!string.IsNullOrEmpty(model.Url))
            {
                if (!Uri.TryCreate(model.Url, UriKind.Absolute, out this.url))
                {
                    throw new Exception("Invalid url: " + model.Url);
                }

                if (this.url.Scheme != Uri.UriSchemeHttp && this.url.Scheme != Uri.UriSchemeHttps)
                {
                    throw new Exception("Invalid url: " + model.Url);
                }
            }

            // Several sources may be kept together, but at least one is required; for example, a
            // model with an empty Content array and no token or URL throws.
            if (this.content == null && this.blobToken == null && this.url == null)
            {
                throw new ArgumentException("The given file model has no content nor blob token nor url");
            }
        }

        /// <summary>
        /// A null array gives a null RequestFile rather than an exception, matching FromModel's
        /// handling of a null model.
        /// </summary>
        public static RequestFile FromContent(byte[] content)
        {
            if (content == null)
            {
                return null;
            }

            return new RequestFile()
            {
                content = content
            };
        }

        public static RequestFile FromModel(FileModel model)
        {
            if (model == null)
            {
                return null;
            }
            return new RequestFile(model);
        }

        public async Task<byte[]> GetContentAsync()
        {
            // The blob token is preferred over the URL. Every instance has some source, so when
            // both content and token are missing the URL is set.
            if (content == null)
            {
                if (this.blobToken != null)
                {
                    this.content = await Global.Storage.GetContentAsync(this.blobToken.Id, this.blobToken.Key);
                }
                else
                {
                    try
                    {
                        if (this.url.Scheme == Uri.UriSchemeHttp || this.url.Scheme == Uri.UriSchemeHttps)
                        {
                            this.content = await new HttpClient().GetByteArrayAsync(this.url);
                        } else
                        {
                            this.content = await new WebClient().DownloadDataTaskAsync(this.url);
                        }
                    }
                    catch (HttpRequestException e)
                    {
                        // Network-level failures become RequestFileDownloadException carrying the
                        // URL; anything else is wrapped in a plain Exception below.
                        throw new RequestFileDownloadException(url.AbsoluteUri, e);
                    }
                    catch (WebException e)
                    {
                        throw new RequestFileDownloadException(url.AbsoluteUri, e);
                    }
                    catch (SocketException e)
                    {
                        throw new RequestFileDownloadException(url.AbsoluteUri, e);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Could not get file at " + url, e);
                    }
                }

            }
            return content;
        }


        public async Task<StoredBlob> StoreOrReferenceAsync(ApplicationDbContext dbContext, byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // Keys are compared byte by byte; a match means the stored blob is already encrypted
            // with this key, so only a reference is added.
            if (this.blobToken != null && Enumerable.SequenceEqual(key, this.blobToken.Key))
            {
                StoredBlob blob = await Global.Storage.GetReferenceAsync(dbContext, this.blobToken.Id);
                blob.RegisterReference();
                return blob;
            }
            if (this.blobToken != null)
            {
                logger.Warn("Re-encrypting blob {0} (this is not ideal)", this.blobToken.Id);
            }
            // Otherwise the bytes are loaded from memory, the old blob or the URL, and stored
            // again encrypted with the given key, with AutoReference set.
            return await Global.Storage.StoreEncryptedAsync(dbContext, await this.GetContentAsync(), key, new BlobCreationOptions { AutoReference = true });
        }
    }
}
