/*
 * Exercises templates and typed orders for every certificate format the site has a typed
 * controller for. typed finds those controllers by reflection, pairing each concrete subclass of a
 * generic base with the format in its CertificateFormat attribute. call invokes a controller
 * action by name and unwraps the Task's result, since the typed controller types are only known at
 * run time. Templates use each formatter's first supported kind; orders are created on a seeded CA
 * with hand-written parameters per format and read back. Further tests check error codes for
 * mismatched templates, CAs, kinds, validity ends and CPF values, plus saving order fields and
 * template validation and permissions.
 */
using System.Reflection;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Templates;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.CertificateFormatting;
using Melsano.Amplia.Site.Controllers;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// Templates (api/templates and the typed api/templates/{format}) and typed orders (api/orders/{format})
/// for every certificate format the site routes, on a CA of the subscription.
/// </summary>
public sealed class TemplatesAndOrdersTests : AmpliaHostTests
{
    /// <summary>
    /// Only non-abstract types whose direct base is a closed form of baseType count, and each one's
    /// format comes from its CertificateFormatAttribute.
    /// </summary>
    private static IEnumerable<(Type controller, CertificateFormats format)> typed(Type baseType) =>
        typeof(TemplatesController).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && t.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == baseType)
            .Select(t => (t, t.GetCustomAttribute<CertificateFormatAttribute>()!.Format));

    private static async Task<object> call(object controller, string method, params object[] args)
    {
        // The method is looked up by the runtime types of the arguments, so they must match the
        // parameter types exactly, and no argument may be null since GetType is called on each.
        var task = (Task)controller.GetType().GetMethod(method, args.Select(a => a.GetType()).ToArray())!.Invoke(controller, args)!;
        await task;
        // Task itself has no Result, so after the await the value is read from the runtime Task<T>
        // type's Result property.
        return task.GetType().GetProperty("Result")!.GetValue(task)!;
    }

    private async Task<ITemplateModel> createTemplateAsync(IServiceScope scope, CertificateFormats format)
    {
        // Uses the first kind the format's formatter supports, so the template's kind is one its
        // format allows.
        var kind = scope.ServiceProvider.GetRequiredService<ICertificateFormatterProvider>().GetCertificateFormatter(format).GetSupportedKinds().First();
        return await controller<TemplatesController>(scope).Create(new CreateTemplateRequest { Name = $"T-{format}", Kind = kind, Format = format });
    }

    [Fact]
    public async Task EachFormatsTemplateIsCreatedWithItsDefaultsAndReadBackTyped()
    {
        using var scope = host.Services.CreateScope();
        foreach (var (type, format) in typed(typeof(TypedTemplatesController<>)))
        {
            var created = await createTemplateAsync(scope, format);
            // Reads the new template back through the typed controller for its format.
            var typedModel = await call(controller(type, scope), "Get", created.Id);

            var parameters = typedModel.GetType().GetProperty("Parameters")!.GetValue(typedModel)!;
            // The Parameters type must be the generic argument of the controller's base class,
            // showing the typed controller returned its own parameters class.
            Assert.Equal(type.BaseType!.GetGenericArguments()[0], parameters.GetType());
            Assert.Equal(format, ((TemplateParameters)parameters).Format);
        }
        // The loop added exactly one template per typed controller, so the untyped list must hold
        // that many and nothing else.
        Assert.Equal(typed(typeof(TypedTemplatesController<>)).Count(), (await controller<TemplatesController>(scope).List()).Count);
    }

    // The formatters give no sample parameters (an empty set for each), so each format gets the fields its rules ask for.
    private static readonly CertificateParameters[] orderParameters =
    [
        new PkiBrazilCertificateParameters { Name = "Ana Souza", Cpf = "529.982.247-25", EmailAddress = "ana@example.com" },
        new SslCertificateParameters { DnsNames = ["amplia.example.com", "*.amplia.example.com"] },
        new CustomCertificateParameters { SubjectName = new NameModel { CommonName = "Ana Souza" } },
    ];

    [Fact]
    public async Task OrdersOfTheTypedFormatsAreCreatedOnATemplateAndReadBack()
    {
        var ca = await seedCAAsync("Issuing");
        using var scope = host.Services.CreateScope();
        // Keyed by format so each parameters object finds its controller. Two controllers with the
        // same format would make ToDictionary throw.
        var controllers = typed(typeof(TypedOrdersController<>)).ToDictionary(c => c.format, c => c.controller);
        foreach (var parameters in orderParameters)
        {
            var template = await createTemplateAsync(scope, parameters.Format);
            // The request type is closed over the parameters' runtime type. The non-generic base
            // exposes CAId, TemplateId and Validity.
            var request = (BaseCreateOrderRequest2)Activator.CreateInstance(typeof(CreateOrderRequest2<>).MakeGenericType(parameters.GetType()))!;
            (request.CAId, request.TemplateId, request.Validity) = (ca.Id, template.Id, TimeSpan.FromDays(365));
            // Parameters is declared only on the generic request type, so it is set through
            // reflection.
            request.GetType().GetProperty("Parameters")!.SetValue(request, parameters);
            var orders = controller(controllers[parameters.Format], scope);

            // dynamic lets the test read Id, TemplateId, CAId and Parameters without naming each
            // format's model type.
            var created = (dynamic)await call(orders, "Create", request);
            var read = (dynamic)await call(orders, "Get", (Guid)created.Id);

            Assert.Equal((Guid?)template.Id, (Guid?)read.TemplateId);
            Assert.Equal(parameters.Format, (CertificateFormats)read.Parameters.Format);
            Assert.Equal((Guid?)ca.Id, (Guid?)read.CAId);
        }
        // The punctuated CPF in the shared parameters object is expected to be digits only after
        // the orders run. Creating an order therefore rewrites the object it was given.
        Assert.Equal("52998224725", ((PkiBrazilCertificateParameters)orderParameters[0]).Cpf);
    }

    [Fact]
    public async Task OrdersMustAgreeWithTheirTemplateAndCAAndFormatRules()
    {
        var ca = await seedCAAsync("Issuing");
        var attributeCA = await seedCAAsync("Attributes", CertificateKinds.Attribute);
        using var scope = host.Services.CreateScope();
        var ssl = await createTemplateAsync(scope, CertificateFormats.SSL);
        var orders = controller<PkiBrazilOrdersController>(scope);
        // Builds a request that the checks below vary one field at a time. With a template no kind
        // is sent; without one the kind is PublicKey. It also sets a validity end 30 days ahead
        // and a default CPF that passes the check.
        CreateOrderRequest2<PkiBrazilCertificateParameters> request(Guid caId, Guid? templateId, string cpf = "52998224725") => new()
        {
            CAId = caId, TemplateId = templateId, Kind = templateId == null ? CertificateKinds.PublicKey : null, ValidityEnd = DateTimeOffset.Now.AddDays(30),
            Parameters = new PkiBrazilCertificateParameters { Name = "Ana", Cpf = cpf },
        };
        // Returns the ErrorCode of the ApiException that Create must throw.
        async Task<ErrorCodes> refused(CreateOrderRequest2<PkiBrazilCertificateParameters> r) => (await Assert.ThrowsAsync<ApiException>(() => orders.Create(r))).ErrorCode;

        // A PkiBrazil order on the SSL template, an order on an attribute CA, and an invalid CPF
        // each get their own code.
        Assert.Equal(ErrorCodes.RequestOrderTemplateFormatMismatch, await refused(request(ca.Id, ssl.Id)));
        Assert.Equal(ErrorCodes.RequestOrderCAKindMismatch, await refused(request(attributeCA.Id, null)));
        Assert.Equal(ErrorCodes.InvalidCpf, await refused(request(ca.Id, null, "111.111.111-12")));
        var noKind = request(ca.Id, null);
        noKind.Kind = null;
        // Without a template, the kind must be given.
        Assert.Equal(ErrorCodes.RequestOrderWithoutTemplateMissingKind, await refused(noKind));
        var noEnd = request(ca.Id, null);
        noEnd.ValidityEnd = null;
        // These requests set no Validity, so clearing ValidityEnd leaves the order with no
        // validity at all.
        Assert.Equal(ErrorCodes.RequestOrderMissingValidityEnd, await refused(noEnd));

        // Without a template the order takes the CA's kind and the parameters' format.
        var order = await orders.Create(request(ca.Id, null));
        // Takes the parameters' format, since no template supplied one.
        Assert.Equal(CertificateFormats.PkiBrazil, order.Format);
    }

    [Fact]
    public async Task OrdersPkiBrazilFieldsChangedThroughTheOrdersRouteAreSaved()
    {
        using var scope = host.Services.CreateScope();
        var order = await orderAsync(scope);

        // Only the PkiBrazil fields are sent through the generic orders route.
        await controller<OrdersController>(scope).Put(order.Id, new OrderData { PkiBrazil = new PkiBrazilOrderFieldsModel { RGNumero = "123456" } });

        var saved = await dbAsync(db => db.Set<Melsano.Amplia.Site.Entities.Order>().FindAsync(order.Id).AsTask());
        // The stored entity is read in a separate context, and its parameters are read back as
        // PkiBrazil.
        Assert.Equal("123456", ((PkiBrazilCertificateParameters)saved!.GetParameters()).RGNumero);
    }

    [Fact]
    public async Task TemplatesAreRefusedForATakenNameAKindTheFormatLacksOrAnotherFormatsParameters()
    {
        using var scope = host.Services.CreateScope();
        var templates = controller<TemplatesController>(scope);
        var ssl = await createTemplateAsync(scope, CertificateFormats.SSL);

        // Reuses the SSL template's name with a different format; names must be unique regardless
        // of format.
        var taken = await Assert.ThrowsAsync<ApiException>(() => templates.Create(new CreateTemplateRequest { Name = ssl.Name, Kind = ssl.Kind, Format = CertificateFormats.Custom }));
        // The SSL format does not support the attribute kind.
        var kind = await Assert.ThrowsAsync<ApiException>(() => templates.Create(new CreateTemplateRequest { Name = "AT", Kind = CertificateKinds.Attribute, Format = CertificateFormats.SSL }));
        // Custom-format parameters on an SSL template are refused as an invalid format. A plain
        // string that is no parameters object is refused as invalid parameters.
        var other = await Assert.ThrowsAsync<ApiException>(() => templates.Put(ssl.Id, new TemplateData { Name = ssl.Name, Policies = [], Parameters = Newtonsoft.Json.Linq.JObject.FromObject(new CustomTemplateParameters()) }));
        var bad = await Assert.ThrowsAsync<ApiException>(() => templates.Put(ssl.Id, new TemplateData { Name = ssl.Name, Policies = [], Parameters = "ssl" }));

        Assert.Equal(ErrorCodes.TemplateNameAlreadyExists, taken.ErrorCode);
        Assert.Equal(ErrorCodes.InvalidTemplateFormat, kind.ErrorCode);
        Assert.Equal(ErrorCodes.InvalidTemplateFormat, other.ErrorCode);
        Assert.Equal(ErrorCodes.INVALID_PARAMETERS, bad.ErrorCode);
        // The taken name reports as unavailable.
        Assert.False(await templates.CheckNameAvailability(ssl.Name));
        // A monitor may list templates but not read one through its format's controller.
        await Assert.ThrowsAsync<Melsano.Spa.Engine.Authorization.ForbiddenException>(() => controller<SslTemplatesController>(scope, Roles.Monitor).Get(ssl.Id));
    }
}
