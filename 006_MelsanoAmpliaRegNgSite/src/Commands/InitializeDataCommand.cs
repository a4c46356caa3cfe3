/*
 * Initializes first-use data for a given Amplia CA id. It checks that the first argument parses as
 * a GUID, passes it to DataInitializer.InitAsync, and prints the name and id of the returned RA
 * and of its certification authority. Any arguments after the first are ignored.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Commands;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("init-data", "Initializes the service for first use")]
public class InitializeDataCommand : ICommand
{
    private readonly DataInitializer dataInitializer;

    public InitializeDataCommand( DataInitializer dataInitializer)
    {
        this.dataInitializer = dataInitializer;
    }

    public async Task RunAsync(List<string> args)
    {
        if (args.Count < 1)
            throw new Exception("The Amplia CA Id must be given as argument");

        var caId = args.First();

        // Guid.TryParse accepts the usual GUID forms, such as with or without hyphens or braces.
        bool valid = Guid.TryParse(caId, out var caGuid);

        if (!valid)
            throw new Exception("Bad Amplia CA Id: '" + caId + "'");

        var ra = await dataInitializer.InitAsync(caGuid);

        Console.WriteLine("Data initialized.");
        Console.WriteLine();
        Console.WriteLine("## CA");
        Console.WriteLine("Name : " + ra.CertificationAuthority.Name);
        Console.WriteLine($"Id   : {ra.CertificationAuthority.Id}");
        Console.WriteLine();
        Console.WriteLine("## RA");
        Console.WriteLine("Name : " + ra.Name);
        Console.WriteLine($"Id   : {ra.Id}");
    }
}
