/*
 * Builds reports over orders, registration agents and devices for the subscription named in the
 * current request, either as paginated lists or as CSV files. Order-based queries keep only orders
 * that belong to the subscription. For a certification authority that means orders from any of its
 * registration authorities; otherwise it means orders whose registration authority is the
 * subscription. Query builders return unexecuted IQueryable objects, which callers count, page or
 * fully load. Each export maps its rows to CSV models through ModelConverter and passes them to
 * ExportCsvReportAsync, which writes them with CsvHelper and hands the bytes to the file export
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Api.Reports;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Classes.Csv;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.Commons.EmailSender;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Business;

/// <summary>
/// Request-scoped report service that reads the subscription from RequestContext on every call, so
/// one instance only serves the request it was built for.
/// </summary>
public class ReportsService
{
    public ReportsService(
        AppDbContext dbContext,
        RequestContext requestContext,
        BusinessService business,
        CertificateTypeService certificateTypeService,
        IOptions<GeneralConfig> generalConfig,
        FileNamesProvider fileNames,
        FileExportService fileExportService,
        ModelConverter mc,
        Melsano.Abstractions.ITimeProvider timeProvider,
        OrderRepository orderRepository,
        IStringLocalizer<ReportsService> localizer,
        IFlavourService flavourService,
        IOptions<AppGeneralConfig> appGeneralConfig,
        EventAnonymizationService eventAnonymizationService
    )
    {
        this.dbContext = dbContext;
        this.requestContext = requestContext;
        this.business = business;
        this.certificateTypeService = certificateTypeService;
        this.generalConfig = generalConfig;
        this.fileNames = fileNames;
        this.fileExportService = fileExportService;
        this.mc = mc;
        this.timeProvider = timeProvider;
        this.orderRepository = orderRepository;
        this.localizer = localizer;
        this.flavourService = flavourService;
        this.appGeneralConfig = appGeneralConfig;
        this.eventAnonymizationService = eventAnonymizationService;
    }

    private readonly AppDbContext dbContext;
    private readonly RequestContext requestContext;
    private readonly BusinessService business;
    private readonly CertificateTypeService certificateTypeService;
    /// <summary>
    /// Supplies the default time zone used to turn the cumulative report's end date into a UTC
    /// cutoff.
    /// </summary>
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly FileNamesProvider fileNames;
    private readonly FileExportService fileExportService;
    /// <summary>
    /// Converts entities into API models, summaries and CSV models, taking the request time zone
    /// where dates are shown.
    /// </summary>
    private readonly ModelConverter mc;
    private readonly Melsano.Abstractions.ITimeProvider timeProvider;
    private readonly OrderRepository orderRepository;
    private readonly IStringLocalizer<ReportsService> localizer;
    private readonly IFlavourService flavourService;
    /// <summary>
    /// Its AgentCertificateEnabled flag decides whether the CAR report only keeps agents with a
    /// stored certificate.
    /// </summary>
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    /// <summary>
    /// Reports which confirmation agents must appear anonymized in the orders CSV.
    /// </summary>
    private readonly EventAnonymizationService eventAnonymizationService;

    /// <summary>
    /// Counts operative, expired and revoked certificates per certificate type as of the end of
    /// parameters.EndDate. It runs three grouped queries over the subscription's orders, merges
    /// them by type id, attaches type names and drops types whose three counts are all zero.
    /// </summary>
    public async Task<CumulativeCertificatesByTypeReportModel> GetCumulativeCertificatesByTypeAsync(CumulativeCertificatesByTypeReportParameters parameters)
    {
        // Must run before the subscription id's Value is read on the next line, so a request
        // without a normal subscription fails here.
        requestContext.EnsureNormalSubscriptionSpecified();
        var sub = await business.GetSubscriptionAsync(requestContext.RequestSubscription.Value.DbSubscriptionId.Value);

        // The cutoff is local midnight at the start of the day after EndDate, in the default time
        // zone, converted to UTC. If EndDate is day D, the cutoff is 00:00 of D+1, so a
        // certificate whose validity starts at 23:59 on day D still counts as started, because
        // starts are compared with <=.
        var endUtcDateTime = Melsano.Spa.Engine.EngineUtil.CreateDateTimeOffsetInDefaultTimeZone(parameters.EndDate.AddDays(1), generalConfig.Value).UtcDateTime;

        // Get the counts for operative certificates from the database.

        var operative = await dbContext.Orders.Include(o => o.Type)
                                      .Where(o => sub is Entities.CertificationAuthority && o.RegistrationAuthority.CertificationAuthorityId == sub.Id || o.RegistrationAuthorityId == sub.Id)
                                      .GroupBy(o => o.TypeId)
                                      .Select(g => new
                                              {
                                                  TypeId = g.Key,
                                                  Count = g.Count(o => o.CertificateValidityStartDateUtc.HasValue
                                                                       && o.CertificateValidityStartDateUtc.Value <= endUtcDateTime
                                                                       && o.CertificateValidityEndDateUtc.HasValue
                                                                       && o.CertificateValidityEndDateUtc.Value > endUtcDateTime
                                                                       && (!o.RevocationDateUtc.HasValue || o.RevocationDateUtc.Value > endUtcDateTime)
                                                                      )
                                              }
                                             )
                                      .ToListAsync();

        // Get the counts for expired certificates from the database.

        var expired = await dbContext.Orders.Include(o => o.Type)
                                     .Where(o => sub is Entities.CertificationAuthority && o.RegistrationAuthority.CertificationAuthorityId == sub.Id || o.RegistrationAuthorityId == sub.Id)
                                     .GroupBy(o => o.TypeId)
                                     .Select(g => new
                                             {
                                                 TypeId = g.Key,
                                                 Count = g.Count(o => o.CertificateValidityStartDateUtc.HasValue
                                                                      && o.CertificateValidityStartDateUtc.Value <= endUtcDateTime
                                                                      && o.CertificateValidityEndDateUtc.HasValue
                                                                      && o.CertificateValidityEndDateUtc.Value <= endUtcDateTime
                                                                      && (!o.RevocationDateUtc.HasValue || o.RevocationDateUtc.Value > endUtcDateTime)
                                                                     )
                                             }
                                            )
                                     .ToListAsync();

        // Get the counts for revoked certificates from the database.

        var revoked = await dbContext.Orders.Include(o => o.Type)
                                     .Where(o => sub is Entities.CertificationAuthority && o.RegistrationAuthority.CertificationAuthorityId == sub.Id || o.RegistrationAuthorityId == sub.Id)
                                     .GroupBy(o => o.TypeId)
                                     .Select(g => new
                                             {
                                                 TypeId = g.Key,
                                                 Count = g.Count(o => o.RevocationDateUtc.HasValue && o.RevocationDateUtc.Value <= endUtcDateTime)
                                             }
                                            )
                                     .ToListAsync();

        // Build the report

        Dictionary<Guid, CumulativeCertificatesByTypeReportItem> itemsByTypeId = operative.ToDictionary(i => i.TypeId, i => new CumulativeCertificatesByTypeReportItem { Operative = i.Count });

        // The three categories are set by the queries above. Operative means started by the
        // cutoff, ending after it and not revoked by it. Expired means started and ended at or
        // before the cutoff without a revocation by it. Revoked counts any revocation at or before
        // the cutoff, whatever the validity dates. The filter sits inside Count, so a type can
        // appear with a count of zero; the Add branch covers a type missing from the operative
        // list.
        foreach (var i in expired)
        {
            if (!itemsByTypeId.TryGetValue(i.TypeId, out var item))
            {
                // The assignment inside Add makes item point at the new entry, so the count set
                // below lands in the dictionary.
                itemsByTypeId.Add(i.TypeId, item = new CumulativeCertificatesByTypeReportItem());
            }

            item.Expired = i.Count;
        }

        foreach (var i in revoked)
        {
            if (!itemsByTypeId.TryGetValue(i.TypeId, out var item))
            {
                itemsByTypeId.Add(i.TypeId, item = new CumulativeCertificatesByTypeReportItem());
            }

            item.Revoked = i.Count;
        }

        var items = new List<CumulativeCertificatesByTypeReportItem>();

        // Names come from the certificate types visible to the request, with default list
        // parameters.
        var types = await certificateTypeService.ListFromRequestAsync(new CertificateTypeListParameters());

        foreach (var kvp in itemsByTypeId)
        {
            // First throws InvalidOperationException when a type id from the orders is not in that
            // list, which fails the whole report.
            kvp.Value.CertificateTypeName = types.Where(ct => ct.Id == kvp.Key).First().Name;

            items.Add(kvp.Value);
        }

        // Removes types with nothing to show. One example is a type whose orders never got a
        // validity start or a revocation by the cutoff.
        items = items.FindAll(r => r.Operative > 0 || r.Expired > 0 || r.Revoked > 0);

        return new()
               { Items = items };
    }

    /// <summary>
    /// Loads the registration agents of authorities under the subscription, together with their
    /// authority, its certification authority, their user and their service place. An agent is kept
    /// when at least one of its report transactions falls in the half-open range [StartDate,
    /// EndDate) in UTC. Scoping compares only the registration authority's CertificationAuthorityId
    /// with the subscription id, unlike the order reports, which also match the registration
    /// authority itself.
    /// </summary>
    public async Task<List<RegistrationAgent>> GetBaseCarReportAsync(CarReportParameters searchParams)
    {
        var sub = await business.GetSubscriptionAsync(requestContext.RequestSubscription!.Value.DbSubscriptionId!.Value);
        // When the flag is false, the certificate condition in the filter is always true, so
        // agents without a certificate blob are kept.
        var certificateRequired = appGeneralConfig.Value.AgentCertificateEnabled;

        var query = dbContext.RegistrationAgents.Include(ra => ra.RegistrationAuthority)
                             .ThenInclude(ra => ra.CertificationAuthority)
                             .Include(ra => ra.User)
                             .Include(ra => ra.ServicePlace)
                             .Where(ra => ra.RegistrationAuthority.CertificationAuthorityId == sub.Id &&
                                          (!certificateRequired || ra.CertificateBlobId != null) &&
                                          ra.ReportTransactions.Any(rt => rt.DateUtc >= (DateTime?)searchParams.StartDate.UtcDateTime && rt.DateUtc < (DateTime?)searchParams.EndDate.UtcDateTime));

        // Both GetCarReportAsync and ExportCarReportAsync build on this list, so the API view and
        // the CSV always show the same agents.
        return await query.ToListAsync();
    }

    public async Task<List<RegistrationAgentModel>> GetCarReportAsync(CarReportParameters searchParams)
    {
        var registrationAgentsList = await GetBaseCarReportAsync(searchParams);
        // Maps every loaded agent to its API model without paging.
        return registrationAgentsList.ConvertAll(mc.ToModel);
    }

    /// <summary>
    /// Exports a caller-supplied agent list, with dates shown in the request's time zone or the
    /// default. An empty list ends in the ApiException thrown by ExportCsvReportAsync.
    /// </summary>
    public async Task<string> ExportRegistrationAgentsReportAsync(List<RegistrationAgent> registrationAgents)
    {
        var registrationAgentsCsvModelList = registrationAgents.ConvertAll(ra => mc.ToCsvModel(ra, requestContext.TimeZoneOrDefault));

        return await ExportCsvReportAsync(registrationAgentsCsvModelList, fileNames.RequestValue.RegistrationAgentsReport!);
    }

    /// <summary>
    /// Exports the CAR agent set with its own CSV model, a semicolon delimiter and a file name
    /// built from the current date and the authority's name.
    /// </summary>
    public async Task<string> ExportCarReportAsync(CarReportParameters searchParams)
    {
        var registrationAgentsList = await GetBaseCarReportAsync(searchParams);

        var registrationAgentsCsvModelList = registrationAgentsList.ConvertAll(ra => mc.ToCarCsvModel(ra, requestContext.TimeZoneOrDefault));

        // Overrides the delimiter that would otherwise follow the current culture.
        var carDelimiter = ";";

        var authority = await requestContext.GetAuthorityFromRequestAsync();

        // The configured CarReport pattern receives the date as yyyyMMdd in slot 0 and the
        // authority name with spaces replaced by hyphens in slot 1. For example, "North Office"
        // becomes "North-Office". With no pattern configured, the format is the empty string, so
        // the base name is empty and the file is named ".csv".
        var fileName = string.Format(
                                     fileNames.Value.CarReport ?? "",
                                     timeProvider.Now.ToString("yyyyMMdd"),
                                     authority.Name.Replace(" ", "-")
                                    );
        return await ExportCsvReportAsync(registrationAgentsCsvModelList, fileName, carDelimiter);
    }

    /// <summary>
    /// Reuses the cumulative computation and exports its rows as they are. If every type was
    /// filtered out, the export fails as an empty report.
    /// </summary>
    public async Task<string> ExportCumulativeCertificatesByTypeAsync(CumulativeCertificatesByTypeReportParameters parameters)
    {
        var report = await GetCumulativeCertificatesByTypeAsync(parameters);
        return await ExportCsvReportAsync(report.Items, fileNames.RequestValue.CumulativeCertificatesByTypeReport!);
    }

    /// <summary>
    /// Shared CSV writer for every export. records may be enumerated twice, once by Any and once by
    /// WriteRecords, so a lazy sequence runs its projection again for the items Any reads.
    /// </summary>
    public async Task<string> ExportCsvReportAsync<TRecord>(IEnumerable<TRecord> records, string fileNameWithoutExtension, string? delimiter = null)
    {
        if (!records.Any())
        {
            // Empty input is refused before any stream is created, so no empty file is ever
            // exported.
            throw new Classes.ApiException(ErrorCodes.CannotExportEmptyReport, "Cannot export an empty report");
        }

        byte[] fileContent;

        using (var memoryStream = new System.IO.MemoryStream())
        {
            // The text encoding comes from Constants.CsvEncoding, so every export shares the same
            // encoding.
            using (var streamWriter = new System.IO.StreamWriter(memoryStream, Site.Classes.Constants.CsvEncoding))
            {
                // Value formatting and, unless overridden below, the delimiter follow the culture
                // of the thread that runs the export.
                var csvConfig = new CsvConfiguration(System.Threading.Thread.CurrentThread.CurrentCulture);

                // A null or empty delimiter keeps the culture's default; only ExportCarReportAsync
                // passes one.
                if (!string.IsNullOrEmpty(delimiter))
                {
                    csvConfig.Delimiter = delimiter;
                }

                // Passing false for leaveOpen makes disposing the CsvWriter also dispose the
                // StreamWriter, and through it the MemoryStream.
                using (var csvWriter = new CsvWriter(streamWriter, csvConfig, false))
                {
                    // Each listed enum type is written through a LocalizedEnumConverter built on
                    // this service's localizer. Enum types not listed fall back to CsvHelper's
                    // default conversion.
                    csvWriter.Context.TypeConverterCache.AddConverter<BrazilIdentificationTypes>(new Classes.Csv.LocalizedEnumConverter(localizer));
                    csvWriter.Context.TypeConverterCache.AddConverter<KeyMediaTypes>(new Classes.Csv.LocalizedEnumConverter(localizer));
                    csvWriter.Context.TypeConverterCache.AddConverter<IssueTypes>(new Classes.Csv.LocalizedEnumConverter(localizer));
                    csvWriter.Context.TypeConverterCache.AddConverter<OrderStatus>(new Classes.Csv.LocalizedEnumConverter(localizer));
                    csvWriter.Context.TypeConverterCache.AddConverter<CryptoDeviceProviders>(new Classes.Csv.LocalizedEnumConverter(localizer));
                    csvWriter.Context.TypeConverterCache.AddConverter<RegistrationAgentStatus>(new Classes.Csv.LocalizedEnumConverter(localizer));
                    csvWriter.Context.TypeConverterCache.AddConverter<EducationLevels>(new Classes.Csv.LocalizedEnumConverter(localizer));
                    csvWriter.Context.TypeConverterCache.AddConverter<TrainingType>(new Classes.Csv.LocalizedEnumConverter(localizer));
                    csvWriter.Context.TypeConverterCache.AddConverter<VoterTitleTypes>(new Classes.Csv.LocalizedEnumConverter(localizer));

                    csvWriter.Context.TypeConverterCache.AddConverter<DeviceStatus>(new Classes.Csv.LocalizedEnumConverter(localizer));
                    csvWriter.Context.TypeConverterCache.AddConverter<DeviceAuditStatus>(new Classes.Csv.LocalizedEnumConverter(localizer));

                    // Class maps are registered only for the orders and order transactions CSV
                    // models; every other record type gets CsvHelper's automatic mapping from its
                    // members. The orders map also receives the labels of the current flavour.
                    if (typeof(TRecord) == typeof(OrdersReportCsvModel))
                    {
                        csvWriter.Context.RegisterClassMap(new OrdersReportCsvModelMap(localizer, flavourService.Labels));
                    }

                    if (typeof(TRecord) == typeof(OrderTransactionsReportCsvModel))
                    {
                        csvWriter.Context.RegisterClassMap(new OrderTransactionsReportCsvModelMap(localizer));
                    }

                    csvWriter.WriteRecords(records);
                    streamWriter.Flush();
                }
            }

            // This runs after all three writers are disposed. MemoryStream.ToArray still returns
            // the written bytes after the stream is closed.
            fileContent = memoryStream.ToArray();
        }

        // The file is handed over as text/csv with ".csv" appended to the given base name, and the
        // method returns whatever string the export service produces.
        return await fileExportService.ExportFileAsync(fileContent, "text/csv", fileNameWithoutExtension + ".csv");
    }

    /// <summary>
    /// Converts devices to CSV models in the request's time zone and exports them under the
    /// configured devices report name.
    /// </summary>
    public async Task<string> ExportDevicesReportAsync(List<Device> devices)
    {
        var devicesCsvModelList = devices.ConvertAll(d => mc.ToCsvModel(d, requestContext.TimeZoneOrDefault));

        return await ExportCsvReportAsync(devicesCsvModelList, fileNames.RequestValue.DevicesReport!);
    }

    /// <summary>
    /// Returns one page of order summaries along with the total number of matching orders. The
    /// count runs on the full filtered query before Skip and Take. For example, 45 matches with
    /// Offset 40 and Limit 20 return 5 summaries and a count of 45.
    /// </summary>
    public async Task<Melsano.Spa.Api.PaginatedSearchResponse<OrderSummary>> GetOrdersReportAsync(OrdersReportSearchParams searchParams)
    {
        var query = await getOrdersReportQueryAsync(searchParams);

        var count = await query.CountAsync();

        var orders = await query.Skip(searchParams.Offset)
                                .Take(searchParams.Limit)
                                .ToListAsync();

        // This Select is lazy; summaries are built when the response enumerates them.
        var summaries = orders.Select(o => mc.ToSummary(o));

        return new(summaries, count);
    }

    /// <summary>
    /// Localized text that replaces anonymized agent fields in the orders CSV.
    /// </summary>
    public string AnonymizedCsvValue => localizer["AnonymizedValue"];

    /// <summary>
    /// Exports every matching order, with no paging, loading the fuller order graph that the CSV
    /// model needs.
    /// </summary>
    public async Task<string> ExportOrdersReportAsync(OrdersReportSearchParams searchParams)
    {
        var query = await getOrdersReportQueryAsync(searchParams, fullOrder: true);
        var orders = await query.ToListAsync();

        // Null confirmation agent ids are passed through as they are. The lookup is made once for
        // the whole list rather than once per order.
        var anonymizedAgentIds = await eventAnonymizationService.GetAnonymizedAgentIdsAsync(orders.Select(o => o.ConfirmationAgentId));

        var ordersCsvModelList = orders.Select(o => {
            var csv = mc.ToOrdersReportCsvModel(o, requestContext.TimeZoneOrDefault);
            // Orders without a confirmation agent, or whose agent is not anonymized, keep the
            // values set by the converter.
            if (o.ConfirmationAgentId.HasValue && anonymizedAgentIds.Contains(o.ConfirmationAgentId.Value))
            {
                csv.ConfirmationAgentName = AnonymizedCsvValue;
                csv.ConfirmationAgentIdentifier = AnonymizedCsvValue;
            }
            return csv;
        });

        // The projection above is lazy, so the CSV models are built while ExportCsvReportAsync
        // enumerates them.
        return await ExportCsvReportAsync(ordersCsvModelList, fileNames.RequestValue.OrdersReport!);
    }

    /// <summary>
    /// Builds the filtered and sorted order query for the summary page and the CSV export.
    /// fullOrder selects the repository query with full order data, skipping document validations;
    /// otherwise it uses the simple one. Nothing runs against the database here except loading the
    /// subscription.
    /// </summary>
    private async Task<IQueryable<Order>> getOrdersReportQueryAsync(OrdersReportSearchParams searchParams, bool fullOrder = false)
    {
        // Build session query filtered by request sub
        requestContext.EnsureNormalSubscriptionSpecified();
        // Because && binds tighter than ||, the scope filter below reads as "sub is a
        // certification authority owning the order's registration authority" or "the order's
        // registration authority is sub".
        var sub = await business.GetSubscriptionAsync(requestContext.RequestSubscription!.Value.DbSubscriptionId!.Value);
        // The summaries read the order's type and holder; the full export also its agents.
        var query = (fullOrder ? orderRepository.GetFullOrders(includeDocumentValidations: false) : orderRepository.GetSimpleOrders())
                             .Where(o => sub is Entities.CertificationAuthority && o.RegistrationAuthority.CertificationAuthorityId == sub.Id || o.RegistrationAuthorityId == sub.Id);

        // MinDate is inclusive and MaxDate exclusive, both compared in UTC. For example, a MinDate
        // at 00:00 of day D with a MaxDate at 00:00 of D+1 selects exactly the orders created on
        // day D. Either bound may be missing, leaving that side open.
        if (searchParams.MinDate.HasValue)
        {
            query = query.Where(o => o.CreationDateUtc >= searchParams.MinDate.Value.UtcDateTime);
        }

        if (searchParams.MaxDate.HasValue)
        {
            query = query.Where(o => o.CreationDateUtc < searchParams.MaxDate.Value.UtcDateTime);
        }

        // The search text is normalized with DbNormalizeNumber and compared with the stored
        // normalized number, so only an exact normalized match is returned; an empty text applies
        // no filter.
        if (!string.IsNullOrEmpty(searchParams.OrderNumber))
        {
            query = query.Where(o => o.NormalizedNumber == searchParams.OrderNumber.DbNormalizeNumber());
        }

        // Sorting by creation date, in the direction given by searchParams.Order, comes last, so
        // the callers' Skip and Take pages follow that order.
        query = query.OrderBy(o => o.CreationDateUtc, searchParams.Order);

        return query;
    }

    /// <summary>
    /// Pages the per-order transaction counts the same way as the orders report: a total count over
    /// the projection, then Offset and Limit.
    /// </summary>
    public async Task<Melsano.Spa.Api.PaginatedSearchResponse<OrderTransactionsReportItem>> GetOrderTransactionsReportAsync(OrderTransactionsReportSearchParams searchParams)
    {
        var projected = await getOrderTransactionsReportQueryProjectedAsync(searchParams);

        var count = await projected.CountAsync();

        var rows = await projected.Skip(searchParams.Offset)
                                  .Take(searchParams.Limit)
                                  .ToListAsync();

        // Dates are converted for display with the request time zone or the default.
        var items = rows.Select(row => mc.ToOrderTransactionsReportItem(row, requestContext.TimeZoneOrDefault));

        return new Melsano.Spa.Api.PaginatedSearchResponse<OrderTransactionsReportItem>(items, count);
    }

    /// <summary>
    /// Loads every projected row with no paging and writes the rows as CSV.
    /// </summary>
    public async Task<string> ExportOrderTransactionsReportAsync(OrderTransactionsReportSearchParams searchParams)
    {
        var projected = await getOrderTransactionsReportQueryProjectedAsync(searchParams);
        var rows = await projected.ToListAsync();

        var csvModels = rows.Select(row => mc.ToOrderTransactionsReportCsvModel(row, requestContext.TimeZoneOrDefault));

        return await ExportCsvReportAsync(csvModels, fileNames.RequestValue.OrderTransactionsReport!);
    }

    /// <summary>
    /// Projects each matching order into one row of transaction counts. Every type and subtype is
    /// turned into its stored code by EnumEncoding.GetCode before the query is built, so the query
    /// compares plain captured values instead of calling GetCode inside the expression.
    /// </summary>
    private async Task<IQueryable<OrderTransactionsReportData>> getOrderTransactionsReportQueryProjectedAsync(OrderTransactionsReportSearchParams searchParams)
    {
        var query = await getOrderTransactionsReportQueryAsync(searchParams);

        // Email, Sms, PsBio, FaceRecognition and DocumentValidation are matched on TypeCode; all
        // the others are matched on SubtypeCode. A single transaction can therefore count in both
        // a type total and a subtype total.
        var emailCode = EnumEncoding.GetCode(OrderTransactionType.Email);
        var smsCode = EnumEncoding.GetCode(OrderTransactionType.Sms);
        var psBioTransactionCode = EnumEncoding.GetCode(OrderTransactionType.PsBio);
        var certificateIssueInstructionsEmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailCertificateIssueInstructions);
        var certificateIssueInstructionsSmsCode = EnumEncoding.GetCode(OrderTransactionSubtype.SmsCertificateIssueInstructions);
        var orderHolderIssuesCertificateEmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailHolderIssuesCertificate);
        var orderRevokeCertificateEmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailRevokeCertificate);

        var agentCertificateIssueInstructionsEmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailAgentCertificateIssueInstructions);
        var agentCertificateIssueInstructionsSmsCode = EnumEncoding.GetCode(OrderTransactionSubtype.SmsAgentCertificateIssueInstructions);

        var onlineIssuanceInstructionsEmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailOnlineIssuanceInstructions);
        var onlineIssuanceInstructionsSmsCode = EnumEncoding.GetCode(OrderTransactionSubtype.SmsOnlineIssuanceInstructions);

        var earlyIssueKey2EmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailEarlyIssueKey2);
        var earlyIssueKey2SmsCode = EnumEncoding.GetCode(OrderTransactionSubtype.SmsEarlyIssueKey2);

        var orderApprovedEmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailOrderApproved);
        var orderPendencyEmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailOrderPendency);
        var orderVideoConferenceInviteEmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailOrderVideoConferenceInvite);
        var orderVideoIdentificationEmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailOrderVideoIdentification);

        var orderOtpSmsCode = EnumEncoding.GetCode(OrderTransactionSubtype.SmsOrderOtp);
        var orderOtpEmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailOrderOtp);

        var orderCertificateRenewalAlertEmailCode = EnumEncoding.GetCode(OrderTransactionSubtype.EmailOrderCertificateRenewalAlert);

        var norletraPSBioEnrollCode = EnumEncoding.GetCode(OrderTransactionSubtype.PsBioEnroll);
        var norletraPSBioVerifyCode = EnumEncoding.GetCode(OrderTransactionSubtype.PsBioVerify);
        var norletraPSBioCpfExistsWithSourceCode = EnumEncoding.GetCode(OrderTransactionSubtype.PsBioCpfExistsWithSource);

        // LivenessCompletedCount counts every FaceRecognition-type transaction, matched on type
        // rather than on a completion subtype.
        var livenessCompletedTypeCode = EnumEncoding.GetCode(OrderTransactionType.FaceRecognition);

        var faceTecLivenessStartedCode = EnumEncoding.GetCode(OrderTransactionSubtype.FaceTecLivenessStarted);
        // The Completed counts count rows, while the Attempts counts add up Quantity over those
        // same rows. For example, two completed rows with quantities 1 and 3 give Completed 2 and
        // Attempts 4.
        var faceTecLivenessCompletedCode = EnumEncoding.GetCode(OrderTransactionSubtype.FaceTecLivenessCompleted);

        var fortFaceLivenessStartedCode = EnumEncoding.GetCode(OrderTransactionSubtype.FortFaceLivenessStarted);
        var fortFaceLivenessCompletedCode = EnumEncoding.GetCode(OrderTransactionSubtype.FortFaceLivenessCompleted);

        var documentValidationTypeCode = EnumEncoding.GetCode(OrderTransactionType.DocumentValidation);
        var documentValidationRequestedCode = EnumEncoding.GetCode(OrderTransactionSubtype.DocumentValidationRequested);

        var acertpixDocumentoscopiaScoreCode = EnumEncoding.GetCode(OrderTransactionSubtype.AcertpixDocumentoscopiaScore);
        var acertpixDocumentoscopiaLiteCode = EnumEncoding.GetCode(OrderTransactionSubtype.AcertpixDocumentoscopiaLite);
        var acertpixDocumentoscopiaProCode = EnumEncoding.GetCode(OrderTransactionSubtype.AcertpixDocumentoscopiaPro);
        var acertpixFacematchCode = EnumEncoding.GetCode(OrderTransactionSubtype.AcertpixFacematch);

        var datavalidBasicCode = EnumEncoding.GetCode(OrderTransactionSubtype.DatavalidBasic);
        var datavalidFacialCode = EnumEncoding.GetCode(OrderTransactionSubtype.DatavalidFacial);
        var datavalidQRCodeCode = EnumEncoding.GetCode(OrderTransactionSubtype.DatavalidQRCode);

        var serproCnpjEnterpriseQueriedCode = EnumEncoding.GetCode(OrderTransactionSubtype.SerproCnpjEnterpriseQueried);

        var orderVideoIdentificationStartedCode = EnumEncoding.GetCode(OrderTransactionSubtype.OrderVideoIdentificationStarted);
        var orderVideoIdentificationCompletedCode = EnumEncoding.GetCode(OrderTransactionSubtype.OrderVideoIdentificationCompleted);
        var orderVideoConferenceFaceAuthenticationCode = EnumEncoding.GetCode(OrderTransactionSubtype.OrderVideoConferenceFaceAuthentication);
        var preValidationDocumentFaceMatchingCode = EnumEncoding.GetCode(OrderTransactionSubtype.PreValidationDocumentFaceMatching);

        // All counts are part of the one query that loads the rows, so each order comes back with
        // its totals already computed. An order without matching transactions gets zero for each
        // Count.
        return query.Select(o => new OrderTransactionsReportData
        {
            OrderId = o.Id,
            Number = o.Number,
            StatusCode = o.StatusCode,
            CreationDateUtc = o.CreationDateUtc,
            EmailCount = o.OrderTransactions.Count(t => t.TypeCode == emailCode),
            SmsCount = o.OrderTransactions.Count(t => t.TypeCode == smsCode),
            PSBioCount = o.OrderTransactions.Count(t => t.TypeCode == psBioTransactionCode),

            LivenessCompletedCount = o.OrderTransactions.Count(t => t.TypeCode == livenessCompletedTypeCode),
            DocumentValidationCount = o.OrderTransactions.Count(t => t.TypeCode == documentValidationTypeCode),
            DocumentValidationRequestedCount = o.OrderTransactions.Count(t => t.SubtypeCode == documentValidationRequestedCode),

            CertificateIssueInstructionsEmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == certificateIssueInstructionsEmailCode),
            CertificateIssueInstructionsSmsCount = o.OrderTransactions.Count(t => t.SubtypeCode == certificateIssueInstructionsSmsCode),
            OrderHolderIssuesCertificateEmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderHolderIssuesCertificateEmailCode),
            OrderRevokeCertificateEmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderRevokeCertificateEmailCode),

            AgentCertificateIssueInstructionsEmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == agentCertificateIssueInstructionsEmailCode),
            AgentCertificateIssueInstructionsSmsCount = o.OrderTransactions.Count(t => t.SubtypeCode == agentCertificateIssueInstructionsSmsCode),

            OnlineIssuanceInstructionsEmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == onlineIssuanceInstructionsEmailCode),
            OnlineIssuanceInstructionsSmsCount = o.OrderTransactions.Count(t => t.SubtypeCode == onlineIssuanceInstructionsSmsCode),

            EarlyIssueKey2EmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == earlyIssueKey2EmailCode),
            EarlyIssueKey2SmsCount = o.OrderTransactions.Count(t => t.SubtypeCode == earlyIssueKey2SmsCode),

            OrderApprovedEmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderApprovedEmailCode),
            OrderPendencyEmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderPendencyEmailCode),
            OrderVideoConferenceInviteEmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderVideoConferenceInviteEmailCode),
            OrderVideoIdentificationEmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderVideoIdentificationEmailCode),

            OrderOtpSmsCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderOtpSmsCode),
            OrderOtpEmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderOtpEmailCode),

            OrderCertificateRenewalAlertEmailCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderCertificateRenewalAlertEmailCode),

            NorletraPSBioEnrollCount = o.OrderTransactions.Count(t => t.SubtypeCode == norletraPSBioEnrollCode),
            NorletraPSBioVerifyCount = o.OrderTransactions.Count(t => t.SubtypeCode == norletraPSBioVerifyCode),
            NorletraPSBioCpfExistsWithSourceCount = o.OrderTransactions.Count(t => t.SubtypeCode == norletraPSBioCpfExistsWithSourceCode),

            FaceTecLivenessStartedCount = o.OrderTransactions.Count(t => t.SubtypeCode == faceTecLivenessStartedCode),
            FaceTecLivenessCompletedCount = o.OrderTransactions.Count(t => t.SubtypeCode == faceTecLivenessCompletedCode),
            FaceTecLivenessAttemptsCount = o.OrderTransactions.Where(t => t.SubtypeCode == faceTecLivenessCompletedCode).Sum(t => t.Quantity),

            FortFaceLivenessStartedCount = o.OrderTransactions.Count(t => t.SubtypeCode == fortFaceLivenessStartedCode),
            FortFaceLivenessCompletedCount = o.OrderTransactions.Count(t => t.SubtypeCode == fortFaceLivenessCompletedCode),
            FortFaceLivenessAttemptsCount = o.OrderTransactions.Where(t => t.SubtypeCode == fortFaceLivenessCompletedCode).Sum(t => t.Quantity),

            AcertpixDocumentoscopiaScoreCount = o.OrderTransactions.Count(t => t.SubtypeCode == acertpixDocumentoscopiaScoreCode),
            AcertpixDocumentoscopiaLiteCount = o.OrderTransactions.Count(t => t.SubtypeCode == acertpixDocumentoscopiaLiteCode),
            AcertpixDocumentoscopiaProCount = o.OrderTransactions.Count(t => t.SubtypeCode == acertpixDocumentoscopiaProCode),
            AcertpixFacematchCount = o.OrderTransactions.Count(t => t.SubtypeCode == acertpixFacematchCode),

            DatavalidBasicCount = o.OrderTransactions.Count(t => t.SubtypeCode == datavalidBasicCode),
            DatavalidFacialCount = o.OrderTransactions.Count(t => t.SubtypeCode == datavalidFacialCode),
            DatavalidQRCodeCount = o.OrderTransactions.Count(t => t.SubtypeCode == datavalidQRCodeCode),

            SerproCnpjEnterpriseQueriedCount = o.OrderTransactions.Count(t => t.SubtypeCode == serproCnpjEnterpriseQueriedCode),

            OrderVideoIdentificationStartedCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderVideoIdentificationStartedCode),
            OrderVideoIdentificationCompletedCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderVideoIdentificationCompletedCode),
            OrderVideoConferenceFaceAuthenticationCount = o.OrderTransactions.Count(t => t.SubtypeCode == orderVideoConferenceFaceAuthenticationCode),
            PreValidationDocumentFaceMatchingCount = o.OrderTransactions.Count(t => t.SubtypeCode == preValidationDocumentFaceMatchingCode),
        });
    }

    /// <summary>
    /// Applies the same subscription scope, date bounds, order number filter and sort as the orders
    /// report query. It reads dbContext.Orders directly with no includes, because the projection
    /// that consumes it reads only columns and transaction counts.
    /// </summary>
    private async Task<IQueryable<Order>> getOrderTransactionsReportQueryAsync(OrderTransactionsReportSearchParams searchParams)
    {
        requestContext.EnsureNormalSubscriptionSpecified();
        var sub = await business.GetSubscriptionAsync(requestContext.RequestSubscription!.Value.DbSubscriptionId!.Value);

        var query = dbContext.Orders
                             .Where(o => sub is Entities.CertificationAuthority && o.RegistrationAuthority.CertificationAuthorityId == sub.Id || o.RegistrationAuthorityId == sub.Id);

        if (searchParams.MinDate.HasValue)
        {
            query = query.Where(o => o.CreationDateUtc >= searchParams.MinDate.Value.UtcDateTime);
        }

        if (searchParams.MaxDate.HasValue)
        {
            query = query.Where(o => o.CreationDateUtc < searchParams.MaxDate.Value.UtcDateTime);
        }

        if (!string.IsNullOrEmpty(searchParams.OrderNumber))
        {
            query = query.Where(o => o.NormalizedNumber == searchParams.OrderNumber.DbNormalizeNumber());
        }

        query = query.OrderBy(o => o.CreationDateUtc, searchParams.Order);

        return query;
    }
}
