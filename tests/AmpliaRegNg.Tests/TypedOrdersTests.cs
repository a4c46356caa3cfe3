/*
 * Calls the Cabo Verde certificate format service directly to create orders and checks which key
 * identifier each certificate type demands. create wraps the requested type in a
 * CaboVerdeCertificateType and passes it with the parameters to CreateOrderAsync. A successful
 * order carries a Cabo Verde holder built from the identifier. A missing identifier raises an
 * ApiException with a specific error code.
 */
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Flavours.CaboVerde;
using Melsano.AmpliaRegNg.Site.Services.Formats;

namespace AmpliaRegNg.Tests;

// Typed orders per country: the certificate format service the typed order controllers call to
// create an order checks the key identifier of each certificate type (Cabo Verde rules).
public class TypedOrdersTests
{
    /// <summary>
    /// One instance is shared by every test in the class.
    /// </summary>
    static readonly CaboVerdeCertificateFormatService format = new(new CaboVerdeFlavourService());

    static Task<Order> create(PkiCaboVerdeCertificateTypes type, CaboVerdeOrderCreateParameters parameters)
        => format.CreateOrderAsync(parameters, new CaboVerdeCertificateType { CaboVerdeType = type });

    [Fact]
    public async Task CaboVerde_SingularOrder_HolderByNif()
    {
        var order = await create(PkiCaboVerdeCertificateTypes.CaboVerdeSingular, new CaboVerdeOrderCreateParameters { Nif = "123456789" });

        // Both casts are checked, so the test fails if the service returns any other order or
        // holder type.
        var holder = Assert.IsType<CaboVerdeHolder>(Assert.IsType<CaboVerdeOrder>(order).Holder);
        Assert.Equal("123456789", holder.Identifier);
    }

    [Fact]
    public async Task CaboVerde_MissingKeyIdentifier_Refused()
    {
        // A Singular order without a Nif is refused.
        var noNif = await Assert.ThrowsAsync<ApiException>(() => create(PkiCaboVerdeCertificateTypes.CaboVerdeSingular, new CaboVerdeOrderCreateParameters()));
        Assert.Equal(ErrorCodes.CaboVerdeNifParameterRequired, noNif.ErrorCode);

        // For the Empresarial type an Identification alone is not enough; the request is refused
        // for the missing country code.
        var noCountry = await Assert.ThrowsAsync<ApiException>(() => create(PkiCaboVerdeCertificateTypes.CaboVerdeEmpresarial, new CaboVerdeOrderCreateParameters { Identification = "999" }));
        Assert.Equal(ErrorCodes.CaboVerdeIdentificationCountryCodeParameterRequired, noCountry.ErrorCode);
    }
}
