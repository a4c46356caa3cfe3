/*
 * Defines a fixed set of media types, each paired with the file extension to use for it. The
 * constructor is private, so these seven static instances are the only ones and can be compared by
 * reference.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public class MimeType
    {
        public string Value { get; private set; }
        public string Extension { get; private set; }

        MimeType(string value, string extension)
        {
            Value = value;
            Extension = extension;
        }

        public static readonly MimeType Pdf = new MimeType("application/pdf", ".pdf");
        public static readonly MimeType Csv = new MimeType("text/csv", ".csv");
        public static readonly MimeType P7s = new MimeType("application/pkcs7-signature", ".p7s");
        public static readonly MimeType Xml = new MimeType("text/xml", ".xml");
        public static readonly MimeType GZip = new MimeType("application/gzip", ".gzip");
        public static readonly MimeType Zip = new MimeType("application/zip", ".zip");
        public static readonly MimeType Txt = new MimeType("text/plain", ".txt");
    }
}
