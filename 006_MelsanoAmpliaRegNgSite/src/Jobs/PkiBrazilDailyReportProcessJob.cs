/*
 * Builds the daily report for one certification authority as a zip archive and stores it in blob
 * storage. runAsync loads the report record. generateAsync then reads, page by page, the orders
 * issued on the report's day. For each order it writes the certificate, holder photo and
 * fingerprint images into the archive, named by the certificate's SHA-1 hash, and adds one
 * semicolon-separated CSV line; the CSV is stored last as Anexo1.csv. The archive is built in a
 * temp file that is rewound and uploaded under a new GUID. runAsync then stores that GUID on the
 * report, marks it generated, logs an event and saves.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Abstractions;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public class PkiBrazilDailyReportProcessJob : BaseJob, IPkiBrazilDailyReportProcessJob
{
    private readonly AppDbContext dbContext;
    private readonly PkiBrazilDailyReportService dailyReportService;
    /// <summary>
    /// Supplies ZipCompressionLevel, which is used for every entry written to the archive.
    /// </summary>
    private readonly IOptions<AppGeneralConfig> appConfig;
    /// <summary>
    /// Supplies BatchSize, the number of orders read per database page.
    /// </summary>
    private readonly IOptions<PkiBrazilDailyReportConfig> dailyReportConfig;
    private readonly OrderService orderService;
    private readonly IBlobStorage blobStorage;
    private readonly EntitiesRepository entitiesRepository;
    private readonly ITimeProvider timeProvider;
    private readonly ITempFileProvider tempFileProvider;
    /// <summary>
    /// Holds the default time zone used both for the report's day boundaries and for the dates
    /// written to the CSV.
    /// </summary>
    private readonly IOptions<GeneralConfig> generalConfig;

    public PkiBrazilDailyReportProcessJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator,
        AppDbContext dbContext, PkiBrazilDailyReportService dailyReportService,
        IOptions<AppGeneralConfig> appConfig, IOptions<PkiBrazilDailyReportConfig> dailyReportConfig,
        OrderService orderService, IBlobStorage blobStorage, EntitiesRepository entitiesRepository,
        ITimeProvider timeProvider, ITempFileProvider tempFileProvider, IOptions<GeneralConfig> generalConfig)
        : base(loggerFactory, executionLocator)
    {
        this.dbContext = dbContext;
        this.dailyReportService = dailyReportService;
        this.appConfig = appConfig;
        this.dailyReportConfig = dailyReportConfig;
        this.orderService = orderService;
        this.blobStorage = blobStorage;
        this.entitiesRepository = entitiesRepository;
        this.timeProvider = timeProvider;
        this.tempFileProvider = tempFileProvider;
        this.generalConfig = generalConfig;
    }

    public Task RunAsync(Guid id, IJobCancellationToken jct)
    {
        // The report id, as text, is handed to the base RunAsync along with the work delegate,
        // which receives a CancellationToken in place of the Hangfire token.
        return RunAsync(id.ToString(), jct, ct => runAsync(id, ct));
    }

    private async Task runAsync(Guid id, CancellationToken ct)
    {
        var report = await dailyReportService.GetRequiredAsync(id);

        // If generateAsync throws, none of these assignments run and SaveChangesAsync is never
        // reached, so the report keeps its previous state.
        report.BlobId = await generateAsync(report, ct);
        report.Pending = false;
        report.DateGenerated = timeProvider.Now;
        
        // The event records the new blob id as its text, and no agent is attached to it.
        entitiesRepository.AddEvent(agent: null, EventTypes.PkiBrazilDailyReportCreated, report, $"{report.BlobId.Value}");

        // The report changes and the event are saved together by this single call.
        await dbContext.SaveChangesAsync(ct);
    }

    private async Task<Guid> generateAsync(PkiBrazilDailyReport report, CancellationToken ct)
    {
        // report.Date is taken as midnight in the default time zone and converted to UTC. With a
        // zone at UTC-3, for example, the window starts at 03:00 UTC that day, and toDate ends it
        // just before 03:00 UTC the next day.
        var fromDate = EngineUtil.CreateDateTimeOffsetInDefaultTimeZone(report.Date, generalConfig.Value).UtcDateTime; 
        var toDate = fromDate.AddDays(1);
        
        using (var tempFile = tempFileProvider.Create())
        {
            // leaveOpen keeps the temp file stream usable after the archive is disposed. Disposing
            // the archive at the end of this block finishes the zip, so the upload below must come
            // after it.
            using (var archive = new ZipArchive(tempFile.Stream, ZipArchiveMode.Create, leaveOpen: true))
            {
                // The includes load the holder's files, the authority and both agents, which the
                // photo lookup and getCsvLine read later. The filter keeps only this authority's
                // orders issued in the half-open window from fromDate up to toDate.
                var query = dbContext.Orders
                    .Include(o => o.Holder).ThenInclude(h => h.Files)
                    .Include(o => o.RegistrationAuthority).ThenInclude(ra => ra.CertificationAuthority)
                    .Include(o => o.ValidationAgent)
                    .Include(o => o.ConfirmationAgent)
                    .Where(o => o.RegistrationAuthority.CertificationAuthorityId == report.CertificationAuthorityId
                        && o.IssueDateUtc.HasValue && o.IssueDateUtc >= fromDate && o.IssueDateUtc < toDate)
                    .OrderBy(o => o.Id);
                // Ordering by Id gives Skip/Take a fixed order, so pages neither overlap nor miss
                // rows; each page is a separate database query.
                int batchSize = dailyReportConfig.Value.BatchSize;

                var csvBuilder = new StringBuilder();
                csvBuilder.AppendLine(getCsvHeader());

                // Page i skips batchSize × i rows: with BatchSize 100, the pass with i = 2 reads
                // rows 200 to 299. The loop stops at the first empty page, so a BatchSize of zero
                // produces an archive holding only the header-only CSV.
                for (var i = 0; ; i++)
                {
                    var orders = await query.Skip(batchSize * i).Take(batchSize).ToListAsync(ct);
                    if (!orders.Any())
                        break;

                    foreach (var order in orders)
                    {
                        // Cancellation is checked once per order, so a cancelled run stops before
                        // the next order's files are written.
                        ct.ThrowIfCancellationRequested();

                        // Item1 of the returned tuple holds the certificate bytes. Their SHA-1 hex
                        // string names every entry written for this order and is the first field
                        // of its CSV line, which ties the files to the row.
                        var certificateInfo = await orderService.GetCertificateFileAsync(order);
                        byte[] certificateData = certificateInfo.Item1;
                        string certSha1 = EngineUtil.ConvertToHexString(SHA1.Create().ComputeHash(certificateData));

                        using (var certificateStream = new MemoryStream(certificateData))
                        {
                            var certZipEntry = archive.CreateEntry($"{certSha1}.cer", appConfig.Value.ZipCompressionLevel);
                            using (var zipStream = certZipEntry.Open())
                                await certificateStream.CopyToAsync(zipStream);
                        }

                        // Of the holder's PhotoValid files, the newest by CreationDate is used.
                        // Its content is streamed from the HolderFiles blob folder, keyed by the
                        // file id.
                        var photoHolderFile = order.Holder.Files
                            .OrderByDescending(f => f.CreationDate)
                            .FirstOrDefault(f => f.Type == HolderFileTypes.PhotoValid.ToString());
                        if (photoHolderFile != null)
                        {
                            using (var zipStream = await blobStorage.OpenReadAsync(BlobStorageFolders.HolderFiles.ToString(), photoHolderFile.Id.ToString()))
                            {
                                var jpegCertificateEntry = archive.CreateEntry($"{certSha1}.jpeg", appConfig.Value.ZipCompressionLevel);
                                using (var zipStream2 = jpegCertificateEntry.Open())
                                    await zipStream.CopyToAsync(zipStream2);
                            }
                        }

                        // Biometrics are fetched only for a BrazilOrder that has a NorletraPSBio
                        // data blob; other orders get no face fallback and no .wsq entries.
                        if (order is BrazilOrder brazilOrder && brazilOrder.NorletraPSBioDataBlobId.HasValue)
                        {
                            var biometricsData = await orderService.GetBiometricsDataAsync(order);
                            var faceBodyPart = biometricsData.BodyParts.FirstOrDefault(bp => bp.BodyPart == BodyPartTypes.Face);

                            // The face image is a fallback, written only when no holder photo was
                            // found, so each order yields at most one .jpeg entry.
                            if (photoHolderFile == null && faceBodyPart != null)
                            {
                                using (var certificateStream = new MemoryStream(faceBodyPart.Data))
                                {
                                    var jpegCertificateEntry = archive.CreateEntry($"{certSha1}.jpeg", appConfig.Value.ZipCompressionLevel);
                                    using (var zipStream = jpegCertificateEntry.Open())
                                        await certificateStream.CopyToAsync(zipStream);
                                }
                            }

                            // Every body part other than the face becomes {sha1}_{n}.wsq, with n
                            // taken from getFingerNumber. A part outside the ten fingers throws
                            // NotSupportedException and fails the whole job.
                            foreach (var fingerData in biometricsData.BodyParts.Where(bp => bp.BodyPart != BodyPartTypes.Face))
                            {
                                using (var certificateStream = new MemoryStream(fingerData.Data))
                                {
                                    var wsqCertificateEntry = archive.CreateEntry($"{certSha1}_{getFingerNumber(fingerData.BodyPart)}{".wsq"}", appConfig.Value.ZipCompressionLevel);
                                    using (var zipStream = wsqCertificateEntry.Open())
                                        await certificateStream.CopyToAsync(zipStream);
                                }
                            }
                        }

                        // The order's CSV line is appended only after all of its files have been
                        // written to the archive.
                        csvBuilder.AppendLine(getCsvLine(certSha1, order));
                    }
                }

                // The CSV is written last, after every page, through a StreamWriter using
                // Encoding.UTF8, which puts a byte-order mark at the start of the entry.
                var anexoZipEntry = archive.CreateEntry("Anexo1.csv", appConfig.Value.ZipCompressionLevel);
                using (var zipStream = anexoZipEntry.Open())
                using (var csvWriter = new StreamWriter(zipStream, Encoding.UTF8))
                    await csvWriter.WriteAsync(csvBuilder.ToString());
            }

            // The stream is rewound so the upload reads the zip from its start. The blob is named
            // by a new GUID in the DailyReports folder, and that GUID is returned for runAsync to
            // store.
            tempFile.Rewind();
            var guid = Guid.NewGuid();
            await blobStorage.PutAsync(BlobStorageFolders.DailyReports.ToString(), guid.ToString(), tempFile.Stream);
            return guid;
        }
    }
    
    /// <summary>
    /// The left hand counts down from thumb 5 to little finger 1, and the right hand counts up from
    /// thumb 6 to little finger 10; any other part throws.
    /// </summary>
    private int getFingerNumber(BodyPartTypes bodyPart)
    {
        return bodyPart switch
        {
            BodyPartTypes.LHandThumb => 5,
            BodyPartTypes.LHandIndex => 4,
            BodyPartTypes.LHandMiddle => 3,
            BodyPartTypes.LHandRing => 2,
            BodyPartTypes.LHandLittle => 1,
            BodyPartTypes.RHandThumb => 6,
            BodyPartTypes.RHandIndex => 7,
            BodyPartTypes.RHandMiddle => 8,
            BodyPartTypes.RHandRing => 9,
            BodyPartTypes.RHandLittle => 10,
            _ => throw new NotSupportedException($"Unable to get finger number from body type {bodyPart}"),
        };
    }
    
    /// <summary>
    /// Builds 19 semicolon-separated fields in the same order as getCsvHeader's columns, so adding
    /// a column means changing both. Values are inserted as they are. Empty codes and agent
    /// identifiers become 0, missing dates and texts become VAZIO, and the two holder identifiers
    /// are filled only for enterprise certificates.
    /// </summary>
    private string getCsvLine(string sha1CertStr, Order order)
    {
        // For any other order type brazilOrder stays null, so the null-conditional reads below
        // yield null, which the helpers turn into VAZIO.
        BrazilOrder? brazilOrder = null;
        if (order is BrazilOrder b)
            brazilOrder = b;

        string csvLine = sha1CertStr;
        csvLine += $";{getStrOrZero(order.ValidationIbgeCode)}";
        csvLine += $";{getStr(order.IssueType)}";
        csvLine += $";{order.RegistrationAuthority.Cnpj}";
        csvLine += $";{getStrOrZero(order.ValidationAgent?.Identifier)}";
        csvLine += $";{getStrOrZero(order.ConfirmationAgent?.Identifier)}";
        csvLine += $";{getStrOrEmpty(order.ValidationDate)}";
        csvLine += $";{getStrOrEmpty(order.ConfirmationDate)}";
        csvLine += $";{getStrOrEmpty(order.IssueDate)}";
        csvLine += $";{getStrOrEmpty(brazilOrder?.NorletraPSBioDate)}";
        csvLine += $";{getStrOrEmpty(brazilOrder?.NorletraPSBioTcn)}";
        csvLine += $";{getStrOrEmpty(brazilOrder?.NorletraPSBioIdn)}";
        csvLine += $";{getStrIfEnterpriseOrEmpty(order.Holder.Identifier, order.Type)}";
        csvLine += $";{getStrIfEnterpriseOrEmpty(order.Holder.OrganizationIdentifier, order.Type)}";
        csvLine += $";{getStrOrEmpty(brazilOrder?.DataValidResponseType)}";
        csvLine += $";{getStrOrEmpty(brazilOrder?.GetResolvedNorletraPSBioStatus())}";
        csvLine += $";{getStr(order?.PaymentType)}";
        csvLine += $";{getStrOrEmpty(order.ValidationAgentIpAddress)}";
        csvLine += $";{getStrOrEmpty(order.IssuerIpAddress)}";
        return csvLine;
    }

    /// <summary>
    /// Fraud and SuspectedFraud map to one code, as do AdherenceOk and ManualAdherenceOk, and
    /// Expired is reported as Pending. A null status gives VAZIO, and any unlisted value throws.
    /// </summary>
    private object getStrOrEmpty(BiometricCollectionStatus? norletraPSBioStatus)
    {
        if (norletraPSBioStatus != null)
        {
            return norletraPSBioStatus.Value switch
            {
                BiometricCollectionStatus.Fraud or BiometricCollectionStatus.SuspectedFraud => Constants.NorletraPSBioStatusTypes.Fraud,
                BiometricCollectionStatus.AdherenceOk or BiometricCollectionStatus.ManualAdherenceOk => Constants.NorletraPSBioStatusTypes.Ok,
                BiometricCollectionStatus.Canceled => Constants.NorletraPSBioStatusTypes.Canceled,
                BiometricCollectionStatus.Duplicate => Constants.NorletraPSBioStatusTypes.Duplicate,
                BiometricCollectionStatus.Expired => Constants.NorletraPSBioStatusTypes.Pending,
                BiometricCollectionStatus.Deleted => Constants.NorletraPSBioStatusTypes.Deleted,
                BiometricCollectionStatus.Error => Constants.NorletraPSBioStatusTypes.Error,
                _ => throw new NotSupportedException($"Unsupported biometric collection status {norletraPSBioStatus.Value}"),
            };
        }
        
        return getStrOrEmpty(string.Empty);
    }

    private object getStrIfEnterpriseOrEmpty(string str, CertificateType type)
    {
        // Only a BrazilCertificateType whose BrazilType is Enterprise returns str, unchanged even
        // when empty; every other type gives VAZIO.
        if (type is BrazilCertificateType brazilCertificateType && brazilCertificateType.BrazilType == PkiBrazilCertificateTypes.Enterprise)
            return str;
        return getStrOrEmpty(string.Empty);
    }

    /// <summary>
    /// Only InPerson and Videoconference are mapped; any other issue type throws and fails the
    /// report.
    /// </summary>
    private string getStr(IssueTypes issueType)
    {
        return issueType switch
        {
            IssueTypes.InPerson => "Presencial",
            IssueTypes.Videoconference => "Videoconferência",
            _ => throw new NotSupportedException($"Unsupported issue type {issueType}"),
        };
    }

    private string getStrOrEmpty(DataValidResponseTypes? responseType)
    {
        // Both single-match kinds give MATCH. Error and CpfInvalid return null, which the
        // interpolation in getCsvLine writes as an empty field rather than VAZIO. A missing
        // response gives VAZIO.
        return responseType switch
        {
            null => getStrOrEmpty(string.Empty),
            DataValidResponseTypes.SingleMatchWithPhoto => "MATCH",
            DataValidResponseTypes.SingleMatchWithoutPhoto => "MATCH",
            DataValidResponseTypes.NoMatch => "NO_MATCH",
            DataValidResponseTypes.NotFound => "NAO_LOCALIZADO",
            DataValidResponseTypes.Error => null,
            DataValidResponseTypes.CpfInvalid => null,
            _ => throw new NotSupportedException($"Unsupported response type {responseType}"),
        };
    }

    private string getStrOrEmpty(DateTimeOffset? date)
    {
        if (date != null)
        {
            // The offset is cut to its sign and hours, so a time of 14:05:00 at offset -03:00 ends
            // in T14:05:00-03. Any minutes in the offset, as in +05:30, are dropped.
            var correctDate = EngineUtil.ConvertToDefaultTimeZone(date.Value, generalConfig.Value);
            return correctDate.ToString("yyyy-MM-dd'T'HH:mm:ss") + correctDate.ToString("zzz").Substring(0, 3);
        }

        return getStrOrEmpty(string.Empty);
    }

    private string getStr(PaymentTypes? paymentType)
    {
        // A null payment type and any unlisted value both give Outros.
        if (paymentType != null)
        {
            return paymentType switch
            {
                PaymentTypes.CreditCart => "Cartao_de_credito",
                PaymentTypes.PrepaidCredit => "Credito pre-pago",
                PaymentTypes.InvoiceByAr => "Faturamento por AR",
                PaymentTypes.Voucher => "Voucher",
                PaymentTypes.Pix => "PIX",
                PaymentTypes.Money => "Dinheiro",
                _ => "Outros",
            };
        }

        return "Outros";
    }

    private string getStrOrEmpty(string str)
    {
        // VAZIO is the marker for null or empty text in most CSV fields.
        return string.IsNullOrEmpty(str) ? "VAZIO" : str;
    }

    private string getStrOrZero(string str)
    {
        // Codes and agent identifiers use 0 as their marker for null or empty text.
        return string.IsNullOrEmpty(str) ? "0" : str;
    }

    private string getCsvHeader()
    {
        return "Hash_SHA1;Codigo_IBGE;Modo_emissao;CNPJ_AR;CPF_AGR_i;CPF_AGR_v;Data_i;Data_v;Data_em;Data_PSBIO;TCN;IDN;CPF_RESP_SELO;CNPJ_titular;Resposta_DATAVALID;Resposta_PSBIO;Forma_pagto;ID_MAQ_AGR;ID_MAQ_cliente";
    }
}
