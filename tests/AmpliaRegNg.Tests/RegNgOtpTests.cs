/*
 * Each test serves the site in-process with its mail sent to a local SMTP receiver that the class
 * owns, seeds the Brazil authorities, and drives the order OTP endpoints through the test client.
 * createOrderAsync posts an order with an electronic registration authority key. It then opens an
 * OTP session on that order directly through ApiSessionProvider and returns the session's token as
 * the state that the anonymous endpoints take. The first test reads the code from the captured
 * mail and checks a wrong code, a right code and an early resend. The second test reads the state
 * in the pre-validation link that a token-issue order's creation returns.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Commons.Tests;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Otps;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The holder's order OTP over HTTP (anonymous, by the state of its OTP session): sent by e-mail through the
/// site's MailKit sender to a local SMTP receiver, validated with the code the mail carries; the holder's pre-validation link.
/// </summary>
[Collection(RegNgSite.Collection)]
public class RegNgOtpTests : IAsyncLifetime
{
    /// <summary>
    /// The receiver is built with the instance, so its Port is known when InitializeAsync
    /// configures the host. DisposeAsync stops the host before disposing the receiver.
    /// </summary>
    readonly SmtpReceiver smtp = new();
    IHost host = null!;
    HttpClient http = null!;
    Guid raId, typeId;
    /// <summary>
    /// Web (camelCase) defaults plus a string enum converter, used for every response read here
    /// that carries an enum such as Failure.
    /// </summary>
    static readonly System.Text.Json.JsonSerializerOptions json = new(System.Text.Json.JsonSerializerDefaults.Web) { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };

    public async Task InitializeAsync()
    {
        // The overrides send mail over loopback without SSL to the receiver's port and limit video
        // identification OTPs to e-mail delivery. They also turn on holder e-mail validation,
        // which the pre-validation test needs for its HolderEmailAddress step.
        host = await RegNgSite.ServeAsync("--Email:ServerHost=127.0.0.1", $"--Email:ServerPort={smtp.Port}", "--Email:EnableSsl=false", "--Email:SenderAddress=noreply@example.com",
            "--Otp:VideoIdentification:DeliveryMethods=Email", "--Order:HolderEmailValidationEnabled=true");
        http = host.GetTestClient();
        using var scope = host.Services.CreateScope();
        (raId, typeId) = await RegNgSite.SeedBrazilAuthoritiesAsync(scope.ServiceProvider);
    }

    public async Task DisposeAsync()
    {
        await RegNgSite.StopAsync(host);
        smtp.Dispose();
    }

    /// <summary>An order created by the sales application, and the state of an OTP session of the purpose on it.</summary>
    async Task<(string number, string state, OrderCreateResponse created)> createOrderAsync(OtpPurposes purpose, IssueTypes issueType = IssueTypes.Presential)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "api/brazil/orders")
        {
            Content = JsonContent.Create(new OrderCreateRequest<BrazilOrderCreateParameters>
            {
                RegistrationAuthority = new AuthorityReference { Id = raId }, CertificateType = new CertificateTypeReference { Id = typeId }, IssueType = issueType, Validity = new PeriodModel { Years = 1 },
                Parameters = new BrazilOrderCreateParameters { Cpf = "12345678909", Name = "FULANO DE TAL", BirthDate = "1980-01-02" },
                Contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "fulano@example.com", Phone = "+5561955555555" },
            }),
        };
        // The key is minted for raId with the electronic registration authority role, and
        // X-Subscription names the same authority.
        request.Headers.Add("X-Api-Key", await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority));
        request.Headers.Add("X-Subscription", raId.ToString());
        var created = (await (await http.SendAsync(request)).Content.ReadFromJsonAsync<OrderCreateResponse>(json))!;
        // The OTP session is opened in-process on the order loaded with its Holder. Only the token
        // of the returned tuple is kept as the state.
        using (var scope = host.Services.CreateScope())
            return (created.Number, scope.ServiceProvider.GetRequiredService<ApiSessionProvider>().CreateOtpSession(await scope.ServiceProvider.GetRequiredService<AppDbContext>().Orders.Include(o => o.Holder).SingleAsync(o => o.Number == created.Number), purpose).token, created);
    }

    [Fact]
    public async Task OrderOtp_SentByEmailToTheHolder_ItsCodeValidates_AnotherSendWaitsForTheResendTime()
    {
        var (number, state, _) = await createOrderAsync(OtpPurposes.VideoIdentification);

        // Two sends go out back to back on one state. The second comes before the resend time, so
        // it must be answered with a Failure, and only one mail reaches the receiver.
        var sent = await http.PostAsJsonAsync("api/order-otps/send", new SendOtpRequest { State = state, DeliveryMethod = OtpDeliveryMethods.Email });
        var again = await http.PostAsJsonAsync("api/order-otps/send", new SendOtpRequest { State = state, DeliveryMethod = OtpDeliveryMethods.Email });
        // If the first send fails, the assertion message carries both response bodies.
        Assert.True(sent.IsSuccessStatusCode, await sent.Content.ReadAsStringAsync() + await again.Content.ReadAsStringAsync());
        var mail = Assert.Single(smtp.Messages);
        // The code is the six-digit number that is neither the order's nor a colour.
        var code = int.Parse(Regex.Matches(MimeKit.MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(mail.Data))).HtmlBody, @"(?<!#)\b\d{6}\b").Select(m => m.Value).First(v => v != number));
        // The wrong code is one below the real one, or 100001 when the real one is 100000, so it
        // always stays six digits. For example, 345678 gives 345677, while 100000 would otherwise
        // give 99999.
        var wrong = await http.PostAsJsonAsync("api/order-otps/validate", new ValidateOtpRequest { State = state, OtpCode = code == 100000 ? 100001 : code - 1 });
        // The right code is sent after one wrong attempt, so a single failure must not block a
        // later correct validation.
        var right = await http.PostAsJsonAsync("api/order-otps/validate", new ValidateOtpRequest { State = state, OtpCode = code });

        Assert.Equal(HttpStatusCode.OK, sent.StatusCode);
        Assert.Equal(["fulano@example.com"], mail.Recipients);
        Assert.NotNull((await again.Content.ReadFromJsonAsync<SendOtpResponse>(json))!.Failure);
        Assert.NotNull((await wrong.Content.ReadFromJsonAsync<ValidateOtpResponse>(json))!.Failure);
        Assert.Null((await right.Content.ReadFromJsonAsync<ValidateOtpResponse>(json))!.Failure);
    }

    [Fact]
    public async Task PreValidationStatus_WithHolderEmailValidationOn_TheLinkATokenOrdersCreationGivesReadsItsSteps()
    {
        // The OTP state made by createOrderAsync is ignored here. The test uses the state carried
        // in the link from the creation response instead.
        var (number, _, created) = await createOrderAsync(OtpPurposes.PreValidation, IssueTypes.Token);
        // The state is the text after "state=" in the link, percent-decoded, so "...?state=a%2Bb"
        // gives "a+b".
        var state = Uri.UnescapeDataString(created.PreValidation.Url.Split("state=")[1]);

        var status = await http.PostAsJsonAsync("api/orders/public/pre-validation/status", new PreValidationStatusRequest { State = state });

        Assert.Equal(HttpStatusCode.OK, status.StatusCode);
        var read = (await status.Content.ReadFromJsonAsync<PreValidationStatusResponse>(json))!;
        // Just after creation the holder's address is unverified, and with holder e-mail
        // validation on, confirming it is the only pre-validation step.
        Assert.Equal((number, false), (read.OrderNumber, read.HolderEmailAddressVerified));
        Assert.Equal([PreValidationSteps.HolderEmailAddress], read.Steps);
    }
}
