/*
 * Declares OTP handling for orders. A repository fetches the last OTP per order and purpose. A
 * service sends OTPs, creates them for e-mail, validates and prepares them, and reports their
 * status.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Otps;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Services;

public interface IOrderOtpRepository
{
    Task<OrderOtp> GetLastAsync(Guid orderId, OtpPurposes purpose);
}

public interface IOrderOtpService
{
    /// <summary>
    /// Sends an OTP to the order holder. 
    /// </summary>
    Task<SendOtpResponse> SendAsync(Order order, OtpPurposes purpose, OtpDeliveryMethods deliveryMethod);

    Task<IssuedOtp> CreateForEmailAsync(Order order, OtpPurposes purpose);

    /// <summary>
    /// The code arrives as an int, so any leading zeros are not kept.
    /// </summary>
    Task<ValidateOtpResponse> ValidateAsync(Order order, OtpPurposes purpose, int code);

    Task<ValidateVideoconferenceOtpResponse> ValidateVideoconferenceAsync(Order order, OtpPurposes purpose, int code);

    PrepareOtpResponse Prepare(Order order, string state);

    Task<OtpStatusResponse> GetStatusAsync(Order order, OtpPurposes purpose);
}
