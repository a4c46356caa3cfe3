/*
 * Stores a named timestamp plan as an Entity Framework entity and issues timestamps by trying the
 * plan's requesters in turn. IssueTspAsync takes raw RFC 3161 request bytes and IssueApiAsync
 * takes a digest model. Each one loads the plan by id, checks the digest length and calls
 * GetPkiRequester().GetTimestamp. Each then adds transaction and event records to the same context
 * and saves them. PkiRequester tries the enabled requesters, available ones first, and returns the
 * first timestamp it gets. When watching is switched on, it marks a failing requester unavailable
 * and schedules a background refresh for it.
 */
using Melsano.Pki;
using Melsano.Pki.Asn1;
using Melsano.Pki.Cades;
using Melsano.TelreTo.Api;
using Melsano.CommonWebApi;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using Hangfire;
using System.Linq.Expressions;
using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using Melsano.TelreTo.Site.Classes.Jobs;

namespace Melsano.TelreTo.Site.Classes {

    /// <summary>
    /// A Timestamp Plan consists of an ordered list of Timestamp Requesters.
    /// </summary>
    public class TimestampPlan {

        /// <summary>
        /// Carries the RFC 3161 status, failure info and status text back to the caller. The
        /// constructor does not set EncodedResponse; IssueTspAsync fills it in afterwards from the
        /// same three values.
        /// </summary>
        public class IssueTspResult {
            public Rfc3161StatusCodes StatusCode { get; set; }
            public Rfc3161FailureInfos? FailureInfo { get; set; }
            public string StatusString { get; set; }
            public byte[] EncodedResponse { get; set; }
            public IssueTspResult(Rfc3161StatusCodes statusCode, string statusString, Rfc3161FailureInfos? failureInfo) {
                this.StatusCode = statusCode;
                this.StatusString = statusString;
                this.FailureInfo = failureInfo;
            }
        }


        internal const string ClassId = "WZpyzP6zWTh8JrH46w1LALXjnOIS8Hwm8kharZFLJWTdPPYTUKCn0A5lY6H0jO1a2dKZaiOn7T8InYvPN6EunwwptqF99j6+ztMz9RmH5ClfcKD+bPdFDu4ybINuSJmiPkWbDH/ii0nmE8YfV3nT0idsVxHQ+6isc3e6FBRwtbHHLzqp1qYbEI/8FP3JxfOZrR6lAeNNyC78I5R6B9T+lF9ssHbR4H+ZVg/tYiQ7vNANpvlLB4dmCrmrOyY3j/fWiyrz2ywt99lQGQVfBgcOuRK/leCvpVp5mOqF0ZhU9X+viEvT1zdtBMGUtpCnLENmu3gNEQ5zokAxNVL3JlhQbb6YbzkaS9eT8ntr1ioeY1IgvDXqN3gDwUJhbOGIEP753OS/V1Ej5KxYJ1jlG5cnU7kupf0rfO3QSNJhkvYssQn8434up3IpPaRm8ztYa0O005lFXVEjVGVWLbQiYoDG1j5SM/64lNjW6/VcHlZkttv1X9Pv/H0QFE3YNRwVixeHpdCaZmcMzYYHKc7wyzI4KpTl0lEt5sD1geGPr7H2v6KJfjcnvTZMdHzSxS7xeDmrZTUbwhowCoJ8PFhiIa6o8cXZ/i21Pomjw+A28oV2ld+h9QCk+b2+sW3XM3839FNFPWaKZBSzZ76YMEQ6X/8ox+PnlIXyF9L7Egux9r8RqX1ER5Dk8ERk1LE68mjL5s+0LCJkiVkZkjBiZdZ4QXwkc9AmgYkewdGBpIy+I6pxYsnatmuc1Zc1UAxibOQ/j18kTnR2OyHJmAhv+QXCiKmqZY1Zx42YR5EzIA0JbZ+JsoIfkQljcf3gWsOkaWeC3L56N2AMZiGKCUqEnXP4cIrFIGojvr8woI20ckm9+gVwqqA1/PEggmNwk+5HV64gt1rHhECaRBYwFQYSKi0gw+WcPTlN6tdD2LVWqIHEnQGUB6NaOU5FK/o+kOnik+SIO4IEK7C/yyTd5UCzXrpdsBMKFh0zyA86A0KuL2sutx8GyquU9kURKy5nTIwxR6Io1NM+2gZTdspoKctZppHfcp4zBex9J20m0gMwzN4Ss1z5lj4fYgy9WB5cAtk6vfjHowfALMUGpjINu9uq6Zzsd7TwRlklOFfBp4os2SEW2fSFMk7D42jUb12PfceQEGnQW02xQD0cIaPfJ5LPjgsbZicYhrJ1RzletGssFsU2/h0hWD6W1OZNLj0MT8KLMKhsuVd7kq23V4ENpYzoUj390RBlDT7y2xH0Kw/LV8u8oJyqtF6dEE/M7ZjphjIencWS2DWQJHYUV6kHkYJ8UGM1C79bE/NL4IWusWV8TM3LEIu2UfsjvTTQMCNPDYmWiWzEUVZTkLFVHQ3+jgFb/yyRAf51oZjoFDEYXpmRgiPd6nsgKPX+ilLfXaJh9jPvvLWbHbMwPpQ9iX3H+pzHnNhsTc4ySidsvcUL8B4553Sv8xXFGr22LsMCYNFd9HFiqFb4cCTnzAJuVTnKbPmLW0kK5WtN2evCIueQuMhjNA3M/0bSJQdt38VQFLq7ncTfjEyZ8XpUYF1j9Wwf9okZVhcg8gLiDeNOToY=";

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Create assigns this key with Guid.NewGuid. IsReadOnly compares it against the standard
        /// plans.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// Create does not check the name. A duplicate name is only rejected by the unique index
        /// when the context saves.
        /// </summary>
        [Required, MaxLength(100), Index(IsUnique = true)]
        public string Name { get; set; }

        /// <summary>
        /// Mapped as the inverse of each requester's Plan navigation property. The filters below
        /// read from this collection.
        /// </summary>
        [InverseProperty("Plan")]
        public virtual ICollection<TimestampRequester> Requesters { get; set; }

        /// <summary>
        /// Returns if this Timestamp Plan is a standard plan, implemented locally by the TelreTo and not editable by the user.
        /// </summary>
        [NotMapped]
        public bool IsReadOnly { get => StandardTimestampPlans.IsStandard(Id); }


        /// <summary>
        /// All usable Timestamp Requesters, e.g., not deleted.
        /// </summary>
        [NotMapped]
        public IEnumerable<TimestampRequester> UsableRequesters {
            // A deferred query, so it is evaluated again on every enumeration and reflects the
            // collection's current Deleted flags.
            get => Requesters.Where(r => !r.Deleted);
        }


        /// <summary>
        /// All Timestamp Requesters that are enabled, e.g., not deleted and explicitly enabled by the admin.
        /// </summary>
        [NotMapped]
        public IEnumerable<TimestampRequester> EnabledRequesters {
            // issueTspAsync uses this to reject plans with nothing enabled, and PkiRequester takes
            // its candidate list from it.
            get => UsableRequesters.Where(r => r.IsEnabled);
        }


        /// <summary>
        /// Creates a new TimestampPlan (without saving it).
        /// </summary>
        /// <param name="dbContext">Database table where entity will be stored.</param>
        /// <param name="name">Name of the new entity.</param>
        /// <returns>The entity.</returns>
        public static TimestampPlan Create(ApplicationDbContext dbContext, string name) {
            // Creating through the DbSet rather than with new lets EF6 hand back a proxy type when
            // proxy creation is enabled.
            var entity = dbContext.TimestampPlans.Create();
            entity.Id = Guid.NewGuid();
            entity.Name = name;
            // Add only marks the entity as Added, so nothing reaches the database until the caller
            // saves the context.
            return dbContext.TimestampPlans.Add(entity);
        }


        /// <summary>
        /// Returns a Melsano.Pki.ITimestampRequester that, in turn, calls all Timestamp Requesters enabled in this plan.
        /// </summary>
        /// <returns>The Melsano.Pki.ITimestampRequester</returns>
        public TimestampPlan.PkiRequester GetPkiRequester() {
            // A new instance is created on each call, so its UseCount always starts at zero.
            return new TimestampPlan.PkiRequester(this);
        }

        /// <summary>
        /// Turns every expected failure into a Rejection tuple instead of an exception, so the
        /// caller can still encode an RFC 3161 response. The checks run in this order: decode,
        /// digest length, plan lookup, enabled requesters, timestamp. Any other exception from the
        /// plan lookup propagates to the caller.
        /// </summary>
        private static async Task<(Rfc3161StatusCodes StatusCode, Rfc3161FailureInfos? FailureInfo, string StatusString, DigestAlgorithmAndValue Digest, byte[] CmsValue)> issueTspAsync(ApplicationDbContext dbContext, ApplicationUser user, Guid planId, byte[] request) {
            logger.Trace($"issueTspAsync start - userId: {user.Id}, planId: {planId}");
            try {
                logger.Trace($"Parsing request - userId: {user.Id}, planId: {planId}");

                DigestAlgorithmAndValue digest = null;
                try {
                    byte[] nonce;
                    digest = Rfc3161Encoding.DecodeRequest(request, out nonce);
                } catch {
                    logger.Warn($"Timestamp gateway received a bad request - userId: {user.Id}, planId: {planId}");
                    return (Rfc3161StatusCodes.Rejection, Rfc3161FailureInfos.BadDataFormat, "The request could not be decoded", digest, null);
                }

                logger.Trace($"Checking request digest - userId: {user.Id}, planId: {planId}");
                try {
                    // The exception message from this check is passed on to the client in the
                    // status string.
                    digest.CheckValueLength();
                } catch (Exception ex) {
                    logger.Warn($"Timestamp gateway received a request with a bad digest - userId: {user.Id}, planId: {planId}");
                    return (Rfc3161StatusCodes.Rejection, Rfc3161FailureInfos.BadDataFormat, "Bad digest: " + ex.Message, digest, null);
                }

                logger.Trace($"Locating timestamp plan - userId: {user.Id}, planId: {planId}");
                TimestampPlan timestampPlan;
                try {
                    timestampPlan = await dbContext.GetTimestampPlanAsync(planId);
                } catch (RestServerResourceNotFoundException ex) {
                    logger.Info(ex, $"The timestamp gateway rejected a request for an invalid plan ({planId})");
                    return (Rfc3161StatusCodes.Rejection, Rfc3161FailureInfos.BadRequest, "Invalid URL; The requested plan does not exist", digest, null);
                }

                logger.Trace($"Validating timestamp plan - userId: {user.Id}, planId: {planId}");
                // Rejects the plan up front when every requester is deleted or disabled. Without
                // this check, PkiRequester would throw a plan failure and the client would see
                // TimeNotAvailable instead.
                if (!timestampPlan.EnabledRequesters.Any()) {
                    logger.Info($"The timestamp gateway rejected a request for a plan with no enabled requesters ({planId})");
                    return (Rfc3161StatusCodes.Rejection, Rfc3161FailureInfos.BadRequest, "The requested plan exists but is currently not supported", digest, null);
                }

                logger.Trace($"Acquiring timestamp from plan - userId: {user.Id}, planId: {planId}");
                CadesTimestamp cadesTimestamp;
                try {
                    // GetTimestamp is synchronous, so this async method blocks while the
                    // requesters are tried.
                    cadesTimestamp = timestampPlan.GetPkiRequester().GetTimestamp(digest);
                } catch (TelreToException ex) when (ex.ErrorCode == ErrorCodes.TimestampRequesterPlanFailure) {
                    logger.Warn(ex, $"Timestamp gateway failure for plan {planId}");
                    return (Rfc3161StatusCodes.Rejection, Rfc3161FailureInfos.TimeNotAvailable, "The requested plan is currently unavailable", digest, null);
                } catch (Exception ex) {
                    logger.Error(ex, $"Timestamp gateway error for plan {planId}");
                    return (Rfc3161StatusCodes.Rejection, Rfc3161FailureInfos.SystemFailure, "The Timestamp Plan failed", digest, null);
                }
            
                // A granted result carries no failure info and no status string, only the encoded
                // CMS timestamp value.
                return (Rfc3161StatusCodes.Granted, null, null, digest, cadesTimestamp.EncodedValue);

            } finally {
                logger.Trace($"issueTspAsync end - userId: {user.Id}, planId: {planId}");
            }
        }

        /// <summary>
        /// Rejections are returned as encoded responses, not thrown. A rejection still writes a
        /// failure event but no ApiTransaction record. Only exceptions from issueTspAsync, encoding
        /// or saving reach the catch block, which records them through InsertDirectExceptionAsync
        /// rather than through this context.
        /// </summary>
        public static async Task<IssueTspResult> IssueTspAsync(ApplicationDbContext dbContext, ApplicationUser user, Guid planId, ClientLibHeaderInformation userAgent, byte[] request) {

            logger.Trace($"IssueTspAsync start - userId: {user.Id}, planId: {planId}");
            try {
                logger.Trace($"Acquiring timestamp - userId: {user.Id}, planId: {planId}");
                
                var response = await issueTspAsync(dbContext, user, planId, request);

                logger.Trace($"Encoding response - userId: {user.Id}, planId: {planId}");
                var result = new IssueTspResult(response.StatusCode, response.StatusString, response.FailureInfo);
                // For rejections CmsValue is null, and only the status fields get encoded.
                result.EncodedResponse = Rfc3161Encoding.EncodeResponse(response.CmsValue, response.StatusCode, response.StatusString, response.FailureInfo);

                logger.Trace($"Creating operation records - userId: {user.Id}, planId: {planId}");
                if (result.StatusCode == Rfc3161StatusCodes.Granted) {
                    ApiTransaction.Insert(dbContext, user, TransactionTypes.TimestampResponseIssue, true, "Timestamp Gateway", planId.ToString());
                    // Digest is never null here, because a granted result is only produced after a
                    // successful decode.
                    Event.InsertSuccess(dbContext, user.Id, Operations.TimestampResponseIssue, userAgent, "Digest: {0} {1}", response.Digest.Algorithm.Name, Util.ConvertToHexString(response.Digest.Value));
                } else {
                    Event.Insert(dbContext, user.Id, Operations.TimestampResponseIssue, false, userAgent, "{0}: {1}", result.StatusCode, result.StatusString);
                }

                logger.Trace($"Persisting changes - userId: {user.Id}, planId: {planId}");
                // One save writes both the transaction and the event. If it fails, the catch below
                // records the exception and rethrows it.
                await dbContext.SaveChangesAsync();

                return result;

            } catch (Exception ex) {
                logger.Error(ex, "Error issuing timestamp through TSP protocol");
                await Event.InsertDirectExceptionAsync(user.Id, Operations.TimestampResponseIssue, userAgent, ex);
                throw;
            } finally {
                logger.Trace($"IssueTspAsync end - userId: {user.Id}, planId: {planId}");
            }
        }



        /// <summary>
        /// Reports failures by throwing instead of encoding a rejection. The empty check below
        /// counts all requesters, deleted and disabled ones included. A plan whose requesters are
        /// all disabled therefore gets past it, fails in GetTimestamp, and ends in the
        /// TimestampRequesterPlanFailure thrown at the end.
        /// </summary>
        public static async Task<Api.Timestamp.TimestampIssueResponse> IssueApiAsync(ApplicationDbContext dbContext,
                ApplicationUser user, Guid planId, ClientLibHeaderInformation userAgent,
                DigestAlgorithmAndValueModel request) {

            Melsano.TelreTo.Api.Timestamp.TimestampIssueResponse response;
            try {
                var timestampPlan = await dbContext.GetTimestampPlanAsync(planId);

                if (!timestampPlan.Requesters.Any()) {
                    throw new Exception($"Timestamp plan {planId} has no requesters");
                }

                var digest = request.ToObject();
                try {
                    digest.CheckValueLength();
                } catch (Exception ex) {
                    // A digest that fails the length check becomes DataTooLong and keeps the
                    // original message. It is still caught by the outer handler and recorded as an
                    // exception event.
                    throw new TelreToException(ErrorCodes.DataTooLong, ex.Message);
                }

                try {
                    var timestamp = timestampPlan.GetPkiRequester().GetTimestamp(digest);

                    ApiTransaction.Insert(dbContext, user, TransactionTypes.TimestampResponseIssue, true, "Timestamp REST API", planId.ToString());
                    Event.InsertSuccess(dbContext, user.Id, Operations.TimestampResponseIssue, userAgent, "Digest: {0} {1}", digest.Algorithm.Name, Util.ConvertToHexString(digest.Value));

                    response = new Api.Timestamp.TimestampIssueResponse() {
                        EncodedValue = timestamp.EncodedValue,
                        Info = timestamp.ToModel()
                    };
                } catch (Exception ex) {
                    logger.Warn(ex, $"Timestamp API failure for plan {planId}");

                    Event.Insert(dbContext, user.Id, Operations.TimestampResponseIssue, false, userAgent, null);
                    response = null;
                }

                // Saves either the success records or the failure event, whichever branch ran.
                await dbContext.SaveChangesAsync();
            } catch (Exception ex) {
                await Event.InsertDirectExceptionAsync(user.Id, Operations.TimestampResponseIssue, userAgent, ex);
                throw;
            }

            // throw outside the try block
            if (response == null) {
                // Throwing after the try keeps the outer catch from recording an exception event
                // as well, since the failure event has already been saved.
                throw TelreToException.Create(ErrorCodes.TimestampRequesterPlanFailure, "Timestamp Plan {0} failed", planId);
            }

            return response;
        }


        /// <summary>
        /// Adapts a plan to the single-requester interface. Only the GetTimestamp calls made
        /// through this wrapper are counted.
        /// </summary>
        public class PkiRequester : Melsano.Pki.ITimestampRequester {

            private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

            public bool Used => UseCount > 0;
            public int UseCount { get; private set; } = 0;


            private TimestampPlan Plan;


            public PkiRequester(TimestampPlan plan) {
                Plan = plan;
            }

            public virtual CadesTimestamp GetTimestamp(DigestAlgorithmAndValue digest) {
                logger.Trace("GetTimestamp start - " + digest.Algorithm.Name + " " + Util.ConvertToHexString(digest.Value));
                try {
                    // Incremented before any attempt, so Used becomes true even when every
                    // requester fails.
                    ++UseCount;

                    // Available requesters sort by priority alone, and unavailable ones get
                    // 1000000 added. For example, available with priority 5 gives 5 and
                    // unavailable with priority 1 gives 1000001. Lower values come first.
                    // Unavailable requesters are still tried, but only after the others.
                    var requesters = Plan.EnabledRequesters.OrderBy(r => (r.IsAvailable ? 0 : 1000000) + r.Priority);
                    // string.Join enumerates the query once, and the foreach sorts it again. The
                    // loop's order is fixed when that sort runs, so IsAvailable changes during the
                    // loop do not reorder it.
                    logger.Trace("Iterating requesters in the following order: " + string.Join(", ", requesters));

                    foreach (var requester in requesters) {
                        logger.Trace($"Attempting to get timestamp from requester {requester.Id}");

                        var stopwatch = Stopwatch.StartNew();
                        try {
                            // The first success returns at once, and the remaining requesters are
                            // not contacted.
                            var cadesTimestamp = requester.GetPkiRequester().GetTimestamp(digest);
                            logger.Trace($"Timestamp Requester {requester.Id} success");

                            return cadesTimestamp;

                        } catch (Exception ex) {
                            if (ex is TimestampRequestException tex) {
                                logger.Warn(ex, $"Timestamp Requester {requester.Id} failed (RFC3161 status code: {tex.Status}, RFC3161 failure info: {tex.FailureInfo})");
                            } else {
                                logger.Warn(ex, $"Timestamp Requester {requester.Id} failed");
                            }
                            // Only a requester that was available gets marked and scheduled. An
                            // already unavailable one that fails again does not get another
                            // refresh job. The flag change is made only on the in-memory entity.
                            if (Global.WatchTimestampRequesters && requester.IsAvailable) {
                                requester.IsAvailable = false;
                                // Hangfire stores the call with requester.Id and runs it after
                                // RefreshInterval, supplying a real cancellation token in place of
                                // JobCancellationToken.Null.
                                BackgroundJob.Schedule(() => RefreshTimestampRequesterJob.RunAsync(requester.Id, JobCancellationToken.Null), RefreshTimestampRequesterJob.RefreshInterval);
                            }
                        } finally {
                            logger.Trace($"Elapsed time on timestamp requester {requester.Id}: {stopwatch.Elapsed}");
                        }
                    }

                    logger.Trace($"Timestamp Plan {Plan.Id} failed");
                    // Reached when no requester is enabled or every one threw. The individual
                    // exceptions are only logged, not attached to this one.
                    throw TelreToException.Create(ErrorCodes.TimestampRequesterPlanFailure, "Timestamp Plan {0} failed", Plan.Id);

                } finally {
                    // Runs on success and on failure alike, so each start trace has a matching end
                    // trace.
                    logger.Trace("GetTimestamp end - " + digest.Algorithm.Name + " " + Util.ConvertToHexString(digest.Value));
                }
            }


        }

    }
}
