using CsvHelper;
using CsvHelper.Configuration;
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Melsano.Signer.Site.Business.Util;

/// <summary>
/// Reads the CSV files of document generation (one row per document: template field values, a
/// "[filename]" column and "Signer_1.Name"-style participant columns, as the CSV template the site
/// hands out) and of contact imports (one contact per row, columns named as the contact request).
/// </summary>
public static class CsvUtilities
{
    /// <summary>
    /// The column holding the generated document's file name.
    /// </summary>
    public const string FilenameColumn = "[filename]";

    // "Signer_1.Email": the participant kind, its number (its step in the flow) and the field.
    private static readonly Regex participantColumn = new(@"^(Signer|Approver|Observer)_(\d+)\.(\w+)$", RegexOptions.IgnoreCase);

    public class CsvFileData
    {
        public List<string> Headers { get; set; } = new();

        /// <summary>
        /// One entry per data row, keyed by header; rows without any value are left out.
        /// </summary>
        public List<Dictionary<string, string>> Entries { get; set; } = new();
    }

    /// <summary>
    /// A first line "SEP=x" (written at the top of the template for spreadsheet programs) names the
    /// delimiter; without it the delimiter is detected among the accepted ones. The text is read as
    /// ISO-8859-1, the template's encoding, unless a byte order mark tells otherwise.
    /// </summary>
    public static CsvFileData ReadCsv(Stream stream)
    {
        using var streamReader = new StreamReader(stream, Encoding.Latin1, detectEncodingFromByteOrderMarks: true, leaveOpen: true);
        var text = streamReader.ReadToEnd();

        string? delimiter = null;
        if (text.StartsWith("SEP=", StringComparison.OrdinalIgnoreCase))
        {
            var lineEnd = text.IndexOf('\n');
            var sepLine = (lineEnd < 0 ? text : text[..lineEnd]).TrimEnd('\r');
            delimiter = sepLine.Length > 4 ? sepLine.Substring(4, 1) : null;
            text = lineEnd < 0 ? string.Empty : text[(lineEnd + 1)..];
        }

        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            MissingFieldFound = null,
            BadDataFound = null,
            TrimOptions = TrimOptions.Trim,
        };
        if (delimiter != null)
        {
            config.Delimiter = delimiter;
        }
        else
        {
            config.DetectDelimiter = true;
            config.DetectDelimiterValues = Constants.CsvDelimiters.Select(c => c.ToString()).ToArray();
        }

        var data = new CsvFileData();
        using var csv = new CsvReader(new StringReader(text), config);
        if (!csv.Read() || !csv.ReadHeader())
            return data;

        data.Headers = csv.HeaderRecord!.ToList();
        while (csv.Read())
        {
            var entry = new Dictionary<string, string>();
            for (var i = 0; i < data.Headers.Count; i++)
            {
                entry[data.Headers[i]] = csv.TryGetField<string>(i, out var value) ? value : null;
            }
            if (entry.Values.All(string.IsNullOrWhiteSpace))
                continue;
            data.Entries.Add(entry);
        }
        return data;
    }

    /// <summary>
    /// The participants and file name of each row, in row order (one item per entry). Participant
    /// columns are "Signer_N.Field", "Approver_N.Field" and "Observer_N.Field" with the fields Name,
    /// Identifier, Email and Phone; N is the participant's step. A participant whose columns are all
    /// empty in a row is not part of that row's flow.
    /// </summary>
    public static List<CsvFlowDataDto> GetFlowDataFromCsv(List<Dictionary<string, string>> entries, ILogger logger)
    {
        var result = new List<CsvFlowDataDto>();
        foreach (var entry in entries)
        {
            var participants = new Dictionary<(string Kind, int Number), ParticipantUserModel>();
            string? filename = null;
            foreach (var (column, value) in entry)
            {
                if (string.Equals(column, FilenameColumn, StringComparison.OrdinalIgnoreCase))
                {
                    filename = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
                    continue;
                }
                var match = participantColumn.Match(column);
                if (!match.Success || string.IsNullOrWhiteSpace(value))
                    continue;

                var key = (match.Groups[1].Value.ToLowerInvariant(), int.Parse(match.Groups[2].Value));
                if (!participants.TryGetValue(key, out var user))
                    participants[key] = user = new ParticipantUserModel();
                switch (match.Groups[3].Value.ToLowerInvariant())
                {
                    case "name": user.Name = value.Trim(); break;
                    case "identifier": user.Identifier = value.Trim(); break;
                    case "email": user.Email = value.Trim(); break;
                    case "phone": user.Phone = value.Trim(); break;
                    default:
                        logger.LogWarning("Unknown participant field in CSV column {Column}", column);
                        break;
                }
            }

            var ordered = participants.OrderBy(p => p.Key.Number).ToList();
            var flowActions = ordered.Where(p => p.Key.Kind != "observer")
                .Select(p => new FlowActionCreateModel
                {
                    Type = p.Key.Kind == "signer" ? FlowActionType.Signer : FlowActionType.Approver,
                    Step = p.Key.Number,
                    User = p.Value,
                }).ToList();
            var observers = ordered.Where(p => p.Key.Kind == "observer")
                .Select(p => new ObserverCreateModel { User = p.Value }).ToList();

            result.Add(new CsvFlowDataDto(filename, flowActions, observers, new List<string>()));
        }
        return result;
    }

    /// <summary>
    /// The row's values as "header: value" lines, in header order, for the row's validation result.
    /// </summary>
    public static List<string> GetInformationFromHeaders(List<string> headers, Dictionary<string, string> entry)
    {
        return headers
            .Where(h => !string.IsNullOrWhiteSpace(entry.GetValueOrDefault(h)))
            .Select(h => $"{h}: {entry[h]}")
            .ToList();
    }

    /// <summary>
    /// One contact per row; the columns are named as the contact request's members (Name,
    /// EmailAddress, Identifier, IdentifierType, Description, Phone; case ignored). A row without
    /// an identifier type takes the instance's default type when it has an identifier.
    /// </summary>
    public static List<CreateContactRequest> ParseContactsCsv(Stream stream, ExceptionBuilder exceptionBuilder, IdentifierScopeConfig identifierScopeConfig)
    {
        var data = ReadCsv(stream);
        if (data.Entries.Count < 1)
            throw exceptionBuilder.Api(ErrorCodes.NoDataFoundInCsv);

        string? field(Dictionary<string, string> entry, string name)
        {
            var header = data.Headers.FirstOrDefault(h => string.Equals(h, name, StringComparison.OrdinalIgnoreCase));
            var value = header != null ? entry[header] : null;
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        return data.Entries.ConvertAll(entry =>
        {
            var identifier = field(entry, nameof(CreateContactRequest.Identifier));
            var typeText = field(entry, nameof(CreateContactRequest.IdentifierType));
            IdentifierTypes? identifierType = null;
            if (typeText != null)
            {
                if (!Enum.TryParse<IdentifierTypes>(typeText, true, out var parsed) || !Enum.IsDefined(parsed))
                    throw exceptionBuilder.Api(ErrorCodes.InvalidReservedValue, new { IdentifierType = typeText });
                identifierType = parsed;
            }
            else if (identifier != null)
            {
                identifierType = identifierScopeConfig.GetDefaultIdentifierType();
            }

            return new CreateContactRequest
            {
                Name = field(entry, nameof(CreateContactRequest.Name)),
                EmailAddress = field(entry, nameof(CreateContactRequest.EmailAddress)),
                Identifier = identifier,
                IdentifierType = identifierType,
                Description = field(entry, nameof(CreateContactRequest.Description)),
                Phone = field(entry, nameof(CreateContactRequest.Phone)),
            };
        });
    }
}
