/*
 * Tests the Datavalid client against a local DatavalidServer that knows one CPF with a name and a
 * birth date. The face validation compares each submitted field and reports a result per field. A
 * CPF the server does not know raises a DatavalidException carrying a DV010 violation. Both calls
 * share a single token request.
 */
using Melsano.Datavalid.Api;
using Melsano.Datavalid.Api.Validation;
using Melsano.Datavalid.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

namespace Clients.Tests;

public class DatavalidTests
{
    [Fact]
    public async Task ValidateFace_ChecksAnswersWithOneTokenAndMapsViolations()
    {
        using var server = new DatavalidServer("key", "secret", new()
        {
            ["52998224725"] = new("MARIA DA SILVA", new DateTime(1980, 5, 17)),
        });
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Datavalid:Endpoint"] = server.Url.TrimEnd('/'),
            ["Datavalid:ConsumerKey"] = "key",
            ["Datavalid:ConsumerSecret"] = "secret",
        }).Build();
        var services = new ServiceCollection();
        services.AddDatavalid().Configure(configuration.GetSection("Datavalid"));
        var datavalid = services.BuildServiceProvider().GetRequiredService<IDatavalidService>();

        // The name differs from the stored one only in letter case, and the birth date is one day
        // later than the stored date.
        var response = await datavalid.ValidateFaceAsync("52998224725", new FaceValidationRequest
        {
            Nome = "Maria da Silva",
            DataNascimento = new DateTime(1980, 5, 18),
            BiometriaFace = new byte[] { 1, 2, 3 },
        });
        Assert.True(response.CpfDisponivel);
        // The name still counts as a match, so the comparison ignores letter case.
        Assert.True(response.Nome);
        Assert.False(response.DataNascimento);
        Assert.False(response.BiometriaFace.Disponivel);

        // "52998224726" is not registered on the server.
        var error = await Assert.ThrowsAsync<DatavalidException>(() => datavalid.ValidateFaceAsync("52998224726", new FaceValidationRequest { Nome = "X" }));
        Assert.Equal(ViolationCode.DV010, Assert.Single(error.Violations).CodeEnum);
        // Only one token request is made across both calls.
        Assert.Single(server.Calls, c => c == "POST /token");
    }
}
