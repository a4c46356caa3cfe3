/*
 * Wraps text bound for HTML. Plain strings go through HttpUtility.HtmlEncode, while Uri values and
 * BypassSecurityTrust inputs are stored unchanged. Every constructor, implicit conversion and
 * FromInterpolated ends in the private constructor. That constructor either keeps the value or
 * passes it to encode, then replaces null with an empty string. FromInterpolated also uses encode,
 * so HtmlValue arguments keep their existing EncodedValue instead of being encoded again. ToString
 * returns EncodedValue, so an instance can be placed straight into string formatting.
 */
using System.Linq;

namespace Melsano.Spa.Engine.Services
{
    /// <summary>
    /// Represents a value that is safe to render directly to HTML.
    /// </summary>
    public sealed class HtmlValue
    {
        /// <summary>
        /// Value that is ready to be rendered to HTML.
        /// </summary>
        /// <remarks>
        /// The value is not unconditionally trusted,
        /// but simple strings can be implicitly converted to HtmlValue.
        /// This means that passing an untrusted string (e.g. input from user)
        /// to a template expression will implicitly convert it to HtmlValue.
        /// </remarks>
        /// <example>
        /// In the following example, variable <c>untrustedString</c> will
        /// be implicitly converted to HtmlValue using
        /// <see cref="HtmlValue.HtmlValue(string)"/> and so it will be a string
        /// that is HTML encoded.
        /// <code>
        /// string untrustedString = GetStringFromUser();
        /// string html = Mustache.Render("I dont trust this value: {{stuff}}", new
        /// {
        ///     stuff = untrustedString // string converted to HtmlValue via implicit conversion
        /// });
        /// </code>
        /// </example>
        public string EncodedValue { get; }

        /// <summary>
        /// Creates a new instance of <see cref="HtmlValue"/> from
        /// a plain string, will calls <c>HttpUtility.HtmlEncode</c> on the value.
        /// </summary>
        /// <param name="value">String value to be encoded into <see cref="EncodedValue"/>.
        /// May be null, <see cref="EncodedValue"/> will be empty string.</param>
        public HtmlValue(string value) : this(value, trustValue: false) { }

        /// <summary>
        /// Creates a new instance of <see cref="HtmlValue"/> from a <see cref="System.Uri"/>.
        /// </summary>
        /// <param name="uri"><see cref="System.Uri"/> value to encode. The <see cref="EncodedValue"/>
        /// will be the <see cref="System.Uri.AbsoluteUri"/>.</param>
        public HtmlValue(System.Uri uri) : this(uri?.AbsoluteUri, trustValue: true) { }

        /// <summary>
        /// Single place where EncodedValue is set, so the null-to-empty rule below holds for every
        /// way of creating an instance.
        /// </summary>
        private HtmlValue(string value, bool trustValue)
        {
            // When trustValue is false, encode already turns null into an empty string. When it is
            // true, a null value passes through unchanged to the next line.
            var encoded = trustValue ? value : encode(value);
            // Covers BypassSecurityTrust(null) and a null Uri, where uri?.AbsoluteUri yields null,
            // so EncodedValue is never null.
            EncodedValue = encoded ?? string.Empty;
        }

        /// <summary>
        /// Implicitly converts a string value to <see cref="HtmlValue"/>.
        /// </summary>
        /// <param name="s">The string to convert.</param>
        /// <remarks>
        /// The string will be HTML encoded to produce the <see cref="HtmlValue"/>.
        /// It should be used for string values that you do not explicitly
        /// trust and deem safe to be rendered to HTML.
        /// </remarks>
        public static implicit operator HtmlValue(string s) => new HtmlValue(s);
        /// <summary>
        /// Implicitly converts a <see cref="System.Uri"/> to <see cref="HtmlValue"/>.
        /// </summary>
        /// <param name="uri">The <see cref="System.Uri"/> to convert.</param>
        /// <remarks>
        /// The value added to the <see cref="HtmlValue"/> object will be the
        /// <see cref="System.Uri.AbsoluteUri"/> and will not be encoded.
        /// </remarks>
        public static implicit operator HtmlValue(System.Uri uri) => new HtmlValue(uri);

        /// <summary>
        /// Mark a string value as safe to be rendered into HTML without
        /// any encoding.
        /// </summary>
        /// <param name="s">String value to be trusted and deemed safe to be rendered
        /// to HTML without any encoding.</param>
        public static HtmlValue BypassSecurityTrust(string s) => new HtmlValue(s, trustValue: true);

        /// <summary>
        /// Builds an <see cref="HtmlValue"/> from an interpolated string. Each
        /// interpolation argument is HTML encoded (strings, <see cref="System.Uri"/>
        /// instances, numbers, etc.) and then embedded into the template
        /// string. The resulting value is marked as trusted because every
        /// interpolated piece has already been encoded.
        /// </summary>
        /// <param name="s">Interpolated expression, e.g.
        /// <c>$"&lt;a&gt;{text}&lt;/a&gt;"</c>.</param>
        public static HtmlValue FromInterpolated(System.FormattableString s)
        {
            // Only the arguments are encoded; the literal template text stays as written. For
            // $"<b>{x}</b>" with x = "a&b", Format is "<b>{0}</b>" and the result is
            // "<b>a&amp;b</b>".
            var format = s.Format;
            var encodedArgs = s.GetArguments()
                .Select(v => encode(v))
                .ToArray();
            // trustValue is true so the finished string is not encoded a second time, which would
            // escape the template's own tags.
            return new HtmlValue(string.Format(format, encodedArgs), trustValue: true);
        }

        private static string encode(object value)
        {
            // Null arguments render as nothing instead of throwing on ToString.
            if (value == null)
            {
                return string.Empty;
            }

            // Reusing EncodedValue avoids double encoding, so "&amp;" does not become "&amp;amp;".
            if (value is HtmlValue asHtmlValue)
            {
                return asHtmlValue.EncodedValue;
            }

            // Matches the Uri constructor: AbsoluteUri is used without HTML encoding.
            if (value is System.Uri unEncodedUri)
            {
                return unEncodedUri.AbsoluteUri;
            }

            // Any other object, such as a number, is formatted with ToString, which uses the
            // current culture, and then HTML encoded.
            return System.Web.HttpUtility.HtmlEncode(value.ToString());
        }

        public override string ToString()
        {
            // Lets an HtmlValue be used directly wherever a string is formatted or concatenated.
            return EncodedValue;
        }
    }
}
