/*
 * Writes a plain-text certificate agreement for an order: a title, then seven numbered sections
 * covering subject data, the public key with its size, fingerprint and PEM text, the CA name,
 * duties of subject and CA, validity and revocation, and the current time, followed by a signed-by
 * line. Every line goes both to the caller's stream as UTF-8 and to a StringBuilder, and the
 * builder's text is returned as the result. Only PkiBrazilCertificateParameters are supported. The
 * heading helpers, TimeProvider and TimeZone come from BaseDocumentGenerator.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Entities;
using Melsano.Pki;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Services.Documents;

public class StandardDocumentGenerator : BaseDocumentGenerator
{
    private readonly IStringLocalizer<StandardDocumentGenerator> localizer;

    public StandardDocumentGenerator(IStringLocalizer<BaseDocumentGenerator> baseLocalizer,
        IOptions<Configuration.AppGeneralConfig> appGeneralConfig,
        Abstractions.ITimeProvider timeProvider,
        IStringLocalizer<StandardDocumentGenerator> localizer)
        : base(baseLocalizer, appGeneralConfig, timeProvider)
    {
        this.localizer = localizer;
    }

    /// <summary>
    /// Matches the plain text that GenerateCertificateAgreementAsync writes.
    /// </summary>
    public override string CertificateAgreementContentType => "text/plain";

    /// <summary>
    /// All writing is synchronous, and the finished text is wrapped in an already completed task.
    /// The stream receives the same lines as the returned string.
    /// </summary>
    public override Task<string> GenerateCertificateAgreementAsync(Stream outStream, Order order,
        CA ca, PublicKey publicKey, TimeSpan validity)
    {
        using (Culture.CreateContext(null))
        {
            // The cast truncates toward zero, so a validity of 364.9 days is stated as 364.
            var validityDays = (int)validity.TotalDays;

            var certParams = order.GetParameters();

            var digestAlgorithm = Classes.CryptoUtil.DefaultDigestAlgorithm;
            var plainBuilder = new StringBuilder();

            // UTF8Encoding(true) writes a byte order mark that the returned string lacks. This
            // StreamWriter constructor does not leave the stream open, so disposing it at the end
            // of the block flushes and closes outStream; the caller cannot read from or append to
            // outStream afterward.
            using (var textWriter = new StreamWriter(outStream, new UTF8Encoding(true)))
            {
                string title = localizer["Title"];
                string paragraph;

                AddHeading1(textWriter, title);
                AddHeading1(plainBuilder, title);

                // Each section heading pre-increments this counter, so the sections are numbered 1
                // to 7 in the order written; inserting a section renumbers all later ones.
                int subjectHeadingCounter = 0;

                paragraph = $"{++subjectHeadingCounter}. {localizer["HeadingSubject"]}";
                AddHeading2(textWriter, paragraph);
                AddHeading2(plainBuilder, paragraph);

                string formatName;

                // The pattern match both checks the type and binds subjectParams; every other
                // parameter type is rejected.
                switch (certParams)
                {
                    case PkiBrazilCertificateParameters subjectParams:

                        // Kept for the closing DigitallySignedBy line, where the subject name is
                        // given as the signer.
                        formatName = subjectParams.Name;

                        string fieldName;
                        string fieldValue;

                        fieldName = localizer["Name"].Value;
                        fieldValue = subjectParams.Name;

                        textWriter.WriteLine($"{fieldName.ToUpper()}: {fieldValue}");
                        plainBuilder.AppendLine($"{fieldName.ToUpper()}: {fieldValue}");

                        fieldName = localizer["Cpf"].Value;
                        fieldValue = subjectParams.Cpf;

                        textWriter.WriteLine($"{fieldName.ToUpper()}: {fieldValue}");
                        plainBuilder.AppendLine($"{fieldName.ToUpper()}: {fieldValue}");

                        // The ID line is written only when the number is present. The issuer is
                        // appended only when present, and the state only after an issuer: number
                        // "123", issuer "SSP" and state "SP" give "123 SSP/SP".
                        if (!string.IsNullOrEmpty(subjectParams.RGNumero))
                        {
                            fieldName = localizer["IDNumber"].Value;
                            fieldValue = subjectParams.RGNumero;

                            if (!string.IsNullOrEmpty(subjectParams.RGEmissor))
                            {
                                fieldValue = $"{fieldValue} {subjectParams.RGEmissor}";

                                if (!string.IsNullOrEmpty(subjectParams.RGEmissorUF))
                                {
                                    fieldValue = $"{fieldValue}/{subjectParams.RGEmissorUF}";
                                }
                            }

                            textWriter.WriteLine($"{fieldName.ToUpper()}: {fieldValue}");
                            plainBuilder.AppendLine($"{fieldName.ToUpper()}: {fieldValue}");
                        }

                        if (subjectParams.BirthDate != null)
                        {
                            fieldName = localizer["BirthDate"].Value;
                            // "d" is the short date pattern of the current culture.
                            fieldValue = subjectParams.BirthDate.Value.ToString("d");

                            textWriter.WriteLine($"{fieldName.ToUpper()}: {fieldValue}");
                            plainBuilder.AppendLine($"{fieldName.ToUpper()}: {fieldValue}");
                        }

                        if (!string.IsNullOrEmpty(subjectParams.EmailAddress))
                        {
                            fieldName = localizer["Email"].Value;
                            fieldValue = subjectParams.EmailAddress;

                            textWriter.WriteLine($"{fieldName.ToUpper()}: {fieldValue}");
                            plainBuilder.AppendLine($"{fieldName.ToUpper()}: {fieldValue}");
                        }

                        break;
                    default:
                        // By the time this is thrown, the title and the first section heading are
                        // already in the writer, and disposing the writer closes the stream.
                        throw new NotSupportedException($"Unsupported format: {certParams.Format}");
                }

                paragraph = $"{++subjectHeadingCounter}. {localizer["HeadingSubjectKey"]}";
                AddHeading2(textWriter, paragraph);
                AddHeading2(plainBuilder, paragraph);

                {
                    string fieldName;
                    string fieldValue;

                    fieldName = localizer["Size"].Value;
                    // For example, a 2048-bit key gives "2048 bits".
                    fieldValue = $"{publicKey.KeySize} bits";

                    textWriter.WriteLine($"{fieldName.ToUpper()}: {fieldValue}");
                    plainBuilder.AppendLine($"{fieldName.ToUpper()}: {fieldValue}");

                    // The label names the digest algorithm, and the value is the hex digest of the
                    // encoded public key, which acts as a key fingerprint.
                    fieldName = localizer["Digest"].Value + " " + digestAlgorithm.Name;
                    fieldValue = Classes.Util.ConvertToHexString(digestAlgorithm.ComputeHash(publicKey.GetEncodedValue()));

                    textWriter.WriteLine($"{fieldName.ToUpper()}: {fieldValue}");
                    plainBuilder.AppendLine($"{fieldName.ToUpper()}: {fieldValue}");

                    textWriter.WriteLine();
                    plainBuilder.AppendLine();

                    paragraph = publicKey.GetPemEncoded();

                    textWriter.WriteLine(paragraph);
                    plainBuilder.AppendLine(paragraph);
                }

                paragraph = $"{++subjectHeadingCounter}. {localizer["HeadingCA"]}";
                AddHeading2(textWriter, paragraph);
                AddHeading2(plainBuilder, paragraph);

                paragraph = ca.SubjectName;
                textWriter.WriteLine(paragraph);
                plainBuilder.AppendLine(paragraph);

                paragraph = $"{++subjectHeadingCounter}. {localizer["HeadingSubjectDuties"]}";
                AddHeading2(textWriter, paragraph);
                AddHeading2(plainBuilder, paragraph);

                // The bound is fixed at three, so the resource keys SubjectDuty1 to SubjectDuty3
                // are used; any further resource entries are ignored unless the bound changes.
                for (var dutyId = 1; dutyId <= 3; dutyId++)
                {
                    paragraph = localizer[$"SubjectDuty{dutyId}"];

                    textWriter.WriteLine("* " + paragraph);
                    plainBuilder.AppendLine($"* {paragraph}");
                }

                paragraph = $"{++subjectHeadingCounter}. {localizer["HeadingCADuties"]}";
                AddHeading2(textWriter, paragraph);
                AddHeading2(plainBuilder, paragraph);

                for (var dutyId = 1; dutyId <= 3; dutyId++)
                {
                    paragraph = localizer[$"CADuty{dutyId}"];

                    textWriter.WriteLine("* " + paragraph);
                    plainBuilder.AppendLine($"* {paragraph}");
                }

                paragraph = $"{++subjectHeadingCounter}. {localizer["HeadingValidity"]}";
                AddHeading2(textWriter, paragraph);
                AddHeading2(plainBuilder, paragraph);

                // validityDays is passed as a format argument to the localized statement.
                paragraph = localizer["ValidityStatement", validityDays];

                textWriter.WriteLine("* " + paragraph);
                plainBuilder.AppendLine($"* {paragraph}");

                // Revocation1 and Revocation2 follow the validity statement as bullets under the
                // same heading.
                for (var dutyId = 1; dutyId <= 2; dutyId++)
                {
                    paragraph = localizer[$"Revocation{dutyId}"];

                    textWriter.WriteLine("* " + paragraph);
                    plainBuilder.AppendLine($"* {paragraph}");
                }

                paragraph = $"{++subjectHeadingCounter}. {localizer["DateTime"]}";
                AddHeading2(textWriter, paragraph);
                AddHeading2(plainBuilder, paragraph);

                // The current time comes from the injected TimeProvider and is converted to the
                // configured TimeZone, then formatted with the culture's "g" pattern (short date
                // and short time).
                paragraph = TimeZoneInfo.ConvertTime(TimeProvider.Now, TimeZone).ToString("g");

                textWriter.WriteLine(paragraph);
                plainBuilder.AppendLine(paragraph);

                textWriter.WriteLine();
                plainBuilder.AppendLine();

                paragraph = localizer["DigitallySignedBy", formatName];

                textWriter.WriteLine(paragraph);
                plainBuilder.AppendLine(paragraph);
            }

            // Read after the writer is disposed; it holds the same text that the writer received,
            // without the byte order mark.
            var plainText = plainBuilder.ToString();

            return Task.FromResult(plainText);
        }
    }
}
