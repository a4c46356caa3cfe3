/*
 * Issues, delivers and checks one-time numeric codes tied to an order and a purpose. SendAsync
 * checks the order and the holder's contact data and enforces a resend wait based on the latest
 * OTP for the purpose. It then creates a record holding only a hash of the code, passes the plain
 * code to the notification service and saves the send details. CreateForEmailAsync creates the
 * record but returns the code to the caller instead of sending it. ValidateAsync checks a
 * submitted code against the latest record, marks it succeeded, logs an event and saves;
 * ValidateVideoconferenceAsync adds an access ticket on success, and GetStatusAsync reports
 * whether the latest code is still usable.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Configuration;
using Melsano.AmpliaRegNg.Api.Otps;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Validators;
using Melsano.Abstractions;
using Melsano.Commons.SmsSender;
using Melsano.Spa.Engine.Services;
using Melsano.Pki;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using RT.Comb;

namespace Melsano.AmpliaRegNg.Site.Services;

public class OrderOtpService : IOrderOtpService
{
    /// <summary>
    /// Bounds for the configured code length. 9 is the largest length for which 10^length still
    /// fits in an int (10^9 = 1,000,000,000, below 2,147,483,647).
    /// </summary>
    private const int MinOtpLength = 1;
    private const int MaxOtpLength = 9;

    private readonly ICombProvider combProvider;
    private readonly ITimeProvider timeProvider;
    private readonly ILogger<OrderOtpService> logger;
    private readonly IPasswordHasher<Order> passwordHasher;
    private readonly AppDbContext dbContext;
    private readonly NotificationService notificationService;
    private readonly IOrderOtpRepository orderOtpRepository;
    private readonly EntitiesRepository entitiesRepository;
    private readonly IOptionsMonitor<OtpConfig> otpConfig;
    private readonly IOptions<OrderConfig> orderConfig;
    private readonly IOptions<SafConfig> safConfig;
    private readonly RequestContext requestContext;
    private readonly IAccessTicketProvider accessTicketProvider;
    private readonly ApiSessionProvider apiSessionProvider;
    private readonly ISmsSender smsSender;
    private readonly Lazy<SecureRandom> secureRandom;

    public OrderOtpService(
        ICombProvider combProvider,
        ITimeProvider timeProvider,
        ILogger<OrderOtpService> logger,
        IPasswordHasher<Order> passwordHasher,
        AppDbContext dbContext,
        NotificationService notificationService,
        IOrderOtpRepository orderOtpRepository,
        EntitiesRepository entitiesRepository,
        IOptionsMonitor<OtpConfig> otpConfig,
        IOptions<OrderConfig> orderConfig,
        IOptions<SafConfig> safConfig,
        RequestContext requestContext,
        IAccessTicketProvider accessTicketProvider,
        ApiSessionProvider apiSessionProvider,
        ISmsSender smsSender)
    {
        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
        this.logger = logger;
        this.passwordHasher = passwordHasher;
        this.dbContext = dbContext;
        this.notificationService = notificationService;
        this.orderOtpRepository = orderOtpRepository;
        this.entitiesRepository = entitiesRepository;
        this.otpConfig = otpConfig;
        this.orderConfig = orderConfig;
        this.safConfig = safConfig;
        this.requestContext = requestContext;
        this.accessTicketProvider = accessTicketProvider;
        this.apiSessionProvider = apiSessionProvider;
        this.smsSender = smsSender;

        // The generator is built on the first call to generateOtp and then reused for the rest of
        // this service instance's life.
        secureRandom = new Lazy<SecureRandom>(() => { return new SecureRandom(); });
    }

    /// <summary>
    /// True only when the order requires a pre-validation photo and the holder's biometrics for the
    /// configured collection type have not yet been captured.
    /// </summary>
    private bool hasPendingPreValidationPhoto(Order order)
    {
        var orderSettings = orderConfig.Value;
        var required = order.RequiresPreValidationPhoto(
            safConfig.Value.Enabled,
            orderSettings.HolderEmailValidationEnabled,
            orderSettings.BiometricCollectionType);

        return required && !order.HasCapturedHolderBiometrics(orderSettings.BiometricCollectionType);
    }

    /// <summary>
    /// Same rule as the photo check, applied to the pre-validation document capture flag.
    /// </summary>
    private bool hasPendingPreValidationDocument(Order order)
    {
        var orderSettings = orderConfig.Value;
        var required = order.RequiresPreValidationDocument(
            safConfig.Value.Enabled,
            orderSettings.HolderEmailValidationEnabled,
            orderSettings.BiometricCollectionType);

        return required && !order.PreValidationDocumentCaptured;
    }

    public async Task<SendOtpResponse> SendAsync(
        Order order,
        OtpPurposes purpose,
        OtpDeliveryMethods deliveryMethod
    )
    {
        // A locked order yields a failure response rather than an exception, unlike the contact
        // checks below.
        if (order.IsDataLocked)
        {
            return new SendOtpResponse
            {
                Failure = SendOtpFailures.Other
            };
        }

        if (deliveryMethod == OtpDeliveryMethods.Email && string.IsNullOrEmpty(order.Holder.EmailAddress))
        {
            throw new ApiException(ErrorCodes.InvalidHolderContact, "Invalid holder contact. Holder does not have email");
        }

        if (deliveryMethod == OtpDeliveryMethods.Sms && string.IsNullOrEmpty(order.Holder.Phone))
        {
            throw new ApiException(ErrorCodes.InvalidHolderContact, "Invalid holder contact. Holder does not have phone");
        }

        // SMS is refused only when neither the principal nor the alternative phone passes the
        // mobile check; one valid number is enough.
        if (deliveryMethod == OtpDeliveryMethods.Sms
            && !Validations.IsMobilePhoneNumber(order.Holder.Phone)
            && !Validations.IsMobilePhoneNumber(order.Holder.AlternativePhone))
        {
            return new SendOtpResponse
            {
                Failure = SendOtpFailures.PhonesWithoutStaticNumbers
            };
        }

        // A holder e-mail validation code can still be sent after the address is verified, as long
        // as a pre-validation photo or document is pending.
        if (purpose == OtpPurposes.HolderEmailValidation &&
            order.Holder.EmailAddressVerified &&
            !hasPendingPreValidationPhoto(order) &&
            !hasPendingPreValidationDocument(order))
        {
            throw new ApiException(
                ErrorCodes.OtpAlreadyValidated,
                $"Cannot send a holder e-mail validation OTP for order {order.Id} with the e-mail already verified");
        }

        // PhoneChange requests skip the resend wait. Every other purpose is throttled against its
        // most recent OTP, and a first request (no previous record) always proceeds.
        if (purpose != OtpPurposes.PhoneChange)
        {
            var order_otp = await orderOtpRepository.GetLastAsync(order.Id, purpose);
            if (order_otp != null)
            {
                var (available, unavailableResponse) = isAvailableForDelivery(order_otp, deliveryMethod, purpose);
                if (!available)
                {
                    return unavailableResponse;
                }
            }
        }

        return await createAndSendOtpAsync(order, purpose, deliveryMethod);
    }

    public async Task<IssuedOtp?> CreateForEmailAsync(Order order, OtpPurposes purpose)
    {
        if (order.IsDataLocked ||
            string.IsNullOrEmpty(order.Holder.EmailAddress) ||
            otpConfig.Get(purpose)?.DeliveryMethodsList.Contains(OtpDeliveryMethods.Email) != true)
        {
            return null;
        }

        var (otp, code) = await createOtpAsync(order, purpose, OtpDeliveryMethods.Email);
        return new IssuedOtp(otp, code);
    }

    private async Task<SendOtpResponse> createAndSendOtpAsync(Order order, OtpPurposes purpose, OtpDeliveryMethods deliveryMethod)
    {
        logger.LogInformation("Order {OrderId} requested OTP", order.Id);

        // The OTP row is saved before the notification is sent, so it exists with DateSent null if
        // sending throws.
        var (otp, otpCode) = await createOtpAsync(order, purpose, deliveryMethod);
        var (messageId, senderName) = await notificationService.SendOtpAsync(order, purpose, deliveryMethod, otpCode);

        otp.DateSent = timeProvider.Now;
        otp.SenderName = senderName ?? string.Empty;
        otp.MessageId = messageId ?? string.Empty;

        // A PhoneChange code is stored under PhoneValidation, so later lookups by PhoneValidation
        // find it.
        if (otp.Purpose == OtpPurposes.PhoneChange)
        {
            otp.Purpose = OtpPurposes.PhoneValidation;
        }

        await dbContext.SaveChangesAsync();

        // The wait uses the settings of the requested purpose, not the stored one. Example:
        // created 10:00:00 with a 60 s ResendTimeout gives a resend timestamp of 10:01:00.
        var can_resend_timestamp = otp.DateCreated + otpConfig.Get(purpose).ResendTimeout;

        return new SendOtpResponse
        {
            CanResendIn = timeProvider.GetMillisecondsUntil(can_resend_timestamp),
        };
    }

    /// <summary>
    /// Returns the tracked entity together with the plain code. Only the hash is persisted, so the
    /// plain code exists only in this return value.
    /// </summary>
    private async Task<(OrderOtp, int)> createOtpAsync(Order order, OtpPurposes purpose, OtpDeliveryMethods deliveryMethod)
    {
        var otpCode = generateOtp(purpose);

        var otp = new OrderOtp()
        {
            Id = combProvider.Create(),
            OrderId = order.Id,
            Hash = hashOtp(otpCode),
            Purpose = purpose,
            DeliveryMethod = deliveryMethod,
            NormalizedDestination = getNormalizedDestination(order, deliveryMethod),
            DateCreated = timeProvider.Now,
            DateSent = null,
            SenderName = string.Empty,
            MessageId = string.Empty
        };

        logger.LogInformation("Generated OTP {OtpId} for order {OrderId}", otp.Id, order.Id);
        dbContext.OrderOtps.Add(otp);
        await dbContext.SaveChangesAsync();

        return (otp, otpCode);
    }

    /// <summary>
    /// E-mail destinations are stored normalized and SMS destinations store the principal phone as
    /// is. Other methods store null, and a null destination later fails the e-mail match check.
    /// </summary>
    private static string? getNormalizedDestination(Order order, OtpDeliveryMethods deliveryMethod)
    {
        return deliveryMethod switch
        {
            OtpDeliveryMethods.Email => order.Holder.EmailAddress?.DbNormalizeEmail(),
            OtpDeliveryMethods.Sms => order.Holder.Phone,
            _ => null
        };
    }

    private (bool available, SendOtpResponse? unavailableResponse) isAvailableForDelivery(
        OrderOtp otp,
        OtpDeliveryMethods deliveryMethod,
        OtpPurposes purpose)
    {
        var create_time_stamp = otp.DateCreated;

        // Example: created 10:00:00 with a 60 s ResendTimeout and now 10:00:45 gives
        // TooEarlyToResend with CanResendIn 15000 ms; at 10:01:00 or later the send is allowed.
        var can_resend_awaiting_timestamp = create_time_stamp + otpConfig.Get(purpose).ResendTimeout;
        if (timeProvider.Now < can_resend_awaiting_timestamp)
        {
            return (false, new SendOtpResponse
            {
                CanResendIn = timeProvider.GetMillisecondsUntil(can_resend_awaiting_timestamp),
                Failure = SendOtpFailures.TooEarlyToResend
            });
        }

        return (true, null);
    }

    public async Task<ValidateOtpResponse> ValidateAsync(
        Order order,
        OtpPurposes purpose,
        int code
    )
    {
        if (order.IsDataLocked)
        {
            return new ValidateOtpResponse
            {
                Failure = ValidateOtpFailures.Other
            };
        }

        // Only the latest OTP for this order and purpose is checked, so a code from an earlier
        // send fails as Incorrect.
        var otp = await orderOtpRepository.GetLastAsync(order.Id, purpose);
        var result = validate(otp, purpose, code);
        var eventData = new EventData
        {
            OtpPurpose = purpose,
            EmailAddress = purpose == OtpPurposes.HolderEmailValidation
                ? order.Holder.EmailAddress
                : null,
        };
        // An event is queued for every outcome, failure or success, and is saved in the same
        // SaveChangesAsync as the DateSucceeded set by validate.
        entitiesRepository.AddEvent(requestContext.Agent, result.Failure.HasValue ? EventTypes.OtpFailure : EventTypes.OtpSuccess, order, null, eventData, false);

        try
        {
            // If this save hits an Entity Framework concurrency conflict, the caller gets
            // AlreadyExists instead of the success result built above.
            await dbContext.SaveChangesAsync();
        }
        catch (DbUpdateConcurrencyException)
        {
            return new ValidateOtpResponse()
            {
                Failure = ValidateOtpFailures.AlreadyExists
            };
        }

        return result;
    }

    public async Task<ValidateVideoconferenceOtpResponse> ValidateVideoconferenceAsync(
        Order order,
        OtpPurposes purpose,
        int code)
    {
        var otp_result = await ValidateAsync(order, purpose, code);

        if (!otp_result.Success)
        {
            return new ValidateVideoconferenceOtpResponse(otp_result);
        }

        // The ticket is issued only after a successful OTP and is scoped to a path built from the
        // order number and the active videoconference number.
        var video_conference_number = order.GetActiveVideoConferenceNumber();

        return new ValidateVideoconferenceOtpResponse(otp_result)
        {
            AccessTicket = accessTicketProvider.Issue($"/api/orders/{order.Number}/video-conference/{video_conference_number}/user-acceptance"),
            VideoconferenceNumber = video_conference_number,
        };
    }

    public PrepareOtpResponse Prepare(Order order, string state)
    {
        // Since state can be anything, just ignore it.
        return new PrepareOtpResponse()
        {
            CanSendSmsToPrincipal = smsSender.CanSendTo(order.Holder.Phone),
            CanSendSmsToAlternative = !string.IsNullOrEmpty(order.Holder.AlternativePhone) && smsSender.CanSendTo(order.Holder.AlternativePhone)
        };
    }

    public async Task<OtpStatusResponse> GetStatusAsync(Order order, OtpPurposes purpose)
    {
        var otp = await orderOtpRepository.GetLastAsync(order.Id, purpose);

        if (otp == null)
        {
            return new OtpStatusResponse();
        }

        var settings = otpConfig.Get(purpose);
        var can_resend_timestamp = otp.DateCreated + settings.ResendTimeout;
        // Sent means the latest code could still be validated. It must not have succeeded, it must
        // be within Validity (inclusive, matching validate's strict "greater than" expiry test),
        // and for e-mail validation the address must still match.
        var sent = otp.DateSucceeded == null &&
            timeProvider.Now <= otp.DateCreated + settings.Validity &&
            destinationStillMatches(otp, purpose);

        return new OtpStatusResponse()
        {
            Sent = sent,
            CanResendIn = Math.Max(0, timeProvider.GetMillisecondsUntil(can_resend_timestamp)),
        };
    }

    private ValidateOtpResponse validate(OrderOtp? otp, OtpPurposes purpose, int code)
    {
        // Checks run in order and the first match wins. A missing record and a wrong code both
        // read Incorrect, and a wrong code that is also expired still reads Incorrect.
        ValidateOtpFailures? failure = null;

        if (otp == null)
        {
            failure = ValidateOtpFailures.Incorrect;
        }
        else if (!verifyOtp(otp, code))
        {
            failure = ValidateOtpFailures.Incorrect;
        }
        else if (timeProvider.Now > otp.DateCreated + otpConfig.Get(purpose).Validity)
        {
            failure = ValidateOtpFailures.Expired;
        }
        else if (otp.DateSucceeded != null)
        {
            failure = ValidateOtpFailures.AlreadyExists;
        }
        else if (!destinationStillMatches(otp, purpose))
        {
            failure = ValidateOtpFailures.AlreadyExists;
        }

        if (failure.HasValue)
        {
            return new ValidateOtpResponse
            {
                Failure = failure
            };
        }

        // Only the entity is changed here; ValidateAsync performs the save.
        otp.DateSucceeded = timeProvider.Now;

        var session = apiSessionProvider.CreateOtpSuccessSession(otp.Order, purpose, otp.NormalizedDestination);
        var success_otp_state = session.Item2;

        return new ValidateOtpResponse
        {
            OrderNumber = otp.Order.Number,
            SuccessOtpState = success_otp_state,
        };
    }

    /// <summary>
    /// Only holder e-mail validation is bound to its destination. If the holder's normalized e-mail
    /// changed after the code was issued, the code no longer validates and GetStatusAsync reports
    /// it as not sent.
    /// </summary>
    private static bool destinationStillMatches(OrderOtp otp, OtpPurposes purpose)
    {
        if (purpose != OtpPurposes.HolderEmailValidation)
        {
            return true;
        }

        return !string.IsNullOrEmpty(otp.NormalizedDestination) &&
            otp.NormalizedDestination == otp.Order.Holder.NormalizedEmailAddress;
    }

    private int generateOtp(OtpPurposes purpose)
    {
        var length = otpConfig.Get(purpose).Length;

        if (length < MinOtpLength || length > MaxOtpLength)
        {
            throw new ArgumentOutOfRangeException(nameof(length), $"OTP length must be between {MinOtpLength} and {MaxOtpLength}");
        }

        // The lower bound keeps the code at the full length. Example: length 6 draws from 100000
        // up to 1000000, so no code starts with zero; length 1 draws from 1 up to 10.
        return secureRandom.Value.Next((int)Math.Pow(10, length - 1), (int)Math.Pow(10, length));
    }

    private string hashOtp(int otpCode)
    {
        // The hasher is called with no user instance; the code's decimal string is what gets
        // hashed.
        return passwordHasher.HashPassword(null!, otpCode.ToString());
    }

    private bool verifyOtp(OrderOtp otp, int providedOtp)
    {
        var result = passwordHasher.VerifyHashedPassword(null!, otp.Hash, providedOtp.ToString());
        // Uses the same null user and decimal string form as hashOtp, so a code verifies only
        // against a hash produced from the same integer.
        return result.IsSuccess();
    }
}
