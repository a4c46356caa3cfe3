/*
 * Writes the plain-text agreement-signature file and provides the heading helpers that document
 * generators use to lay out text. A concrete subclass supplies the agreement content type and the
 * agreement generation itself. This base class reads the document time zone and culture from
 * configuration on first use and caches them. Headings are always upper-cased. Level-2 headings
 * are preceded by blank lines, so sections are separated the same way whether the text goes to a
 * StreamWriter or a StringBuilder.
 */
using Melsano.Abstractions;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Pki;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Certificate = Melsano.Amplia.Site.Entities.Certificate;

namespace Melsano.Amplia.Site.Services.Documents
{
    /// <summary>
    /// Generates documents using the C# boilerplate code.
    /// </summary>
    public abstract class BaseDocumentGenerator : IDocumentGenerator
    {
        #region Static Members

        /// <summary>
        /// This is whatever AppendLine writes, which is Environment.NewLine. It lets
        /// countNewLinesAtEnd count exactly the terminators that the StringBuilder heading helpers
        /// append.
        /// </summary>
        private static readonly string StringBuilderLineTerminator = new StringBuilder().AppendLine().ToString();

        #endregion

        #region Members

        private readonly IStringLocalizer<BaseDocumentGenerator> localizer;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;

        /// <summary>
        /// TimeProvider.
        /// </summary>
        protected readonly ITimeProvider TimeProvider;

        /// <summary>
        /// Filled on first read of TimeZone and then reused, so later changes to the options value
        /// are not picked up by this instance.
        /// </summary>
        private TimeZoneInfo _timeZone;
        private CultureInfo _culture;

        #endregion

        #region Properties

        public abstract string CertificateAgreementContentType { get; }

        /// <summary>
        /// Timezone used in documents.
        /// </summary>
        protected TimeZoneInfo TimeZone => _timeZone ?? (_timeZone = appGeneralConfig.Value.GetDocumentTimeZoneInfo());

        /// <summary>
        /// Culture used in documents.
        /// </summary>
        protected CultureInfo Culture => _culture ?? (_culture = appGeneralConfig.Value.GetDocumentCultureInfo());

        #endregion

        #region Constructors

        /// <summary>
        /// Creates new BaseDocumentGenerator.
        /// </summary>
        public BaseDocumentGenerator(
            IStringLocalizer<BaseDocumentGenerator> currentCultureLocalizer, IOptions<AppGeneralConfig> appGeneralConfig, ITimeProvider timeProvider)
        {
            this.localizer = currentCultureLocalizer;
            this.appGeneralConfig = appGeneralConfig;

            this.TimeProvider = timeProvider;
        }

        #endregion

        #region Methods

        public abstract Task<string> GenerateCertificateAgreementAsync(Stream outStream, Order order, CA ca, PublicKey publicKey, TimeSpan validity);

        /// <summary>
        /// Writes an upper-cased title, then numbered sections "1." and "2.". They hold the hex of
        /// the agreement hash and of the signature. The method is not async, so the exception for
        /// an unsigned certificate is thrown directly to the caller rather than placed in the
        /// returned task.
        /// </summary>
        public virtual Task GenerateAgreementSignatureFileAsync(Stream outStream, Certificate certificate)
        {
            // The context from Culture.CreateContext() stays open for the whole body, including
            // the localizer lookups and the upper-casing in the heading helpers.
            using (Culture.CreateContext())
            {
                // Checked before anything is written, so nothing reaches the stream when there is
                // no signed agreement.
                if (!certificate.HasSignedAgreement) throw new InvalidOperationException();

                // The StreamWriter is created without leaveOpen, so disposing it also closes
                // outStream. The caller cannot write more to the stream after this returns. The
                // writer emits a UTF-8 BOM.
                using (var streamWriter = new StreamWriter(outStream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true)))
                {            
                    AddHeading1(streamWriter, $"{localizer["AgreementSignature"]}");
                    var i = 0;

                    AddHeading2(streamWriter, $"{++i}. {localizer["AgreementDigest"]}");
                    streamWriter.WriteLine(Util.ConvertToHexString(certificate.AgreementToSignHash));

                    AddHeading2(streamWriter, $"{++i}. {localizer["RsaSignature"]}");
                    streamWriter.WriteLine(Util.ConvertToHexString(certificate.AgreementSignature));
                }

                return Task.CompletedTask;
            }
        }

        protected static void AddHeading1(StreamWriter writer, string s)
        {
            writer.WriteLine($"{s.ToUpper()}");
        }

        /// <summary>
        /// Assumes the previous output ended with a line break. The two WriteLine calls then leave
        /// two blank lines before the heading, and one blank line follows it.
        /// </summary>
        protected static void AddHeading2(StreamWriter writer, string s)
        {
            writer.WriteLine();
            writer.WriteLine();
            writer.WriteLine($"{s.ToUpper()}");
            writer.WriteLine();
        }

        protected static void AddHeading1(StringBuilder sb, string s)
        {
            sb.AppendLine($"{s.ToUpper()}");
        }

        /// <summary>
        /// Pads the builder so exactly three terminators precede the heading, whatever is already
        /// there. If the text ends with one terminator, two are added, which gives two blank lines.
        /// If it already ends with three or more, nothing is added. An empty builder gets three,
        /// which puts blank lines at the top.
        /// </summary>
        protected static void AddHeading2(StringBuilder sb, string s)
        {
            var linesToAdd = 3 - countNewLinesAtEnd(sb);
            if (linesToAdd > 0)
            {
                for (var i = 0; i < linesToAdd; i++)
                {
                    sb.AppendLine();
                }
            }
            sb.AppendLine($"{s.ToUpper()}");
            sb.AppendLine();
        }

        private static int countNewLinesAtEnd(StringBuilder sb)
        {
            // The pattern matches the run of terminators reaching the end of the text. For "abc"
            // followed by two terminators, the match covers both and the method returns 2. With no
            // trailing terminator, the match is empty and the method returns 0.
            var m = Regex.Match(sb.ToString(), $"({StringBuilderLineTerminator})*$");
            if(!m.Success) return 0;

            return m.Length / StringBuilderLineTerminator.Length;
        }

        #endregion
    }
}
