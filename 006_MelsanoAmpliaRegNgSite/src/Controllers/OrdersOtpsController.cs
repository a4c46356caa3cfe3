/*
 * Runs the one-time-password steps for an order without requiring a login. Each endpoint validates
 * the State value from the body into an OTP session through ApiSessionProvider, loads the order
 * named by that session, and hands it to IOrderOtpService to prepare, send, validate, or validate
 * a videoconference code. The order id and purpose come from the validated session and never from
 * the request body, so a call acts on the order its State was issued for.
 */
using Melsano.AmpliaRegNg.Api.Otps;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/order-otps")]
public class OrdersOtpsController : BusinessController
{
    private readonly IOrderOtpService orderOtpService;
    private readonly ApiSessionProvider apiSessionProvider;
    private readonly OrderRepository orderRepository;

    public OrdersOtpsController(BusinessService businessService,
        IOrderOtpService orderOtpService,
        ApiSessionProvider apiSessionProvider,
        OrderRepository orderRepository) : base(businessService)
    {
        this.orderOtpService = orderOtpService;
        this.apiSessionProvider = apiSessionProvider;
        this.orderRepository = orderRepository;
    }

    [AllowAnonymous]
    [HttpPost("prepare")]
    public async Task<PrepareOtpResponse> Prepare(PrepareOtpRequest request)
    {
        var session = this.apiSessionProvider.ValidateAndGetOtpSession(request.State);
        var order = await orderRepository.SelectByIdAsync(session.OrderId);

        // Prepare receives the original State string itself rather than the session purpose,
        // unlike the other three steps.
        return orderOtpService.Prepare(order, request.State);
    }

    [AllowAnonymous]
    [HttpPost("send")]
    public async Task<SendOtpResponse> Send(SendOtpRequest request)
    {
        var session = this.apiSessionProvider.ValidateAndGetOtpSession(request.State);
        var order = await orderRepository.SelectByIdAsync(session.OrderId);

        // The purpose stored in the session decides what the code is for, and the client only
        // picks the delivery method.
        return await orderOtpService.SendAsync(order, session.Purpose, request.DeliveryMethod);
    }

    [AllowAnonymous]
    [HttpPost("validate")]
    public async Task<ValidateOtpResponse> Validate(ValidateOtpRequest request)
    {
        var session = this.apiSessionProvider.ValidateAndGetOtpSession(request.State);
        var order = await orderRepository.SelectByIdAsync(session.OrderId);

        return await orderOtpService.ValidateAsync(order, session.Purpose, request.OtpCode);
    }

    [AllowAnonymous]
    [HttpPost("validate-videoconference")]
    public async Task<ValidateVideoconferenceOtpResponse> ValidateVideoconference(ValidateOtpRequest request)
    {
        // Reuses ValidateOtpRequest and differs from Validate only in the service call and the
        // response type.
        var session = this.apiSessionProvider.ValidateAndGetOtpSession(request.State);
        var order = await orderRepository.SelectByIdAsync(session.OrderId);

        return await orderOtpService.ValidateVideoconferenceAsync(order, session.Purpose, request.OtpCode);
    }
}
