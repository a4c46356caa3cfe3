/*
 * Runs one RFB query from the command line. It prints either the approved name and organization,
 * or the return code and failure reason.
 */
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Commands;

namespace Melsano.AmpliaRegNg.Site.Commands;

/// <summary>
/// Command to test the RFB query service
/// </summary>
[Command("test-rfb-query", "Tests the RFB query")]
public class TestRfbQueryCommand : ICommand
{
    private readonly RfbQueryService rfbQueryService;

    /// <summary>
    /// Creates a new instance of <see cref="TestRfbQueryCommand"/>
    /// </summary>
    public TestRfbQueryCommand(RfbQueryService rfbQueryService)
    {
        this.rfbQueryService = rfbQueryService;
    }

    /// <inheritdoc />
    public async Task RunAsync(List<string> args)
    {
        // ElementAtOrDefault yields null for missing positions, so absent arguments reach the
        // empty check instead of throwing; the CNPJ may stay null and is passed on as is.
        string cpf = args.ElementAtOrDefault(0);
        string birthDateString = args.ElementAtOrDefault(1);
        string cnpj = args.ElementAtOrDefault(2);

        if (string.IsNullOrEmpty(cpf) || string.IsNullOrEmpty(birthDateString))
        {
            throw new Exception("Syntax: test-rfb-query <cpf> <birth date> [<cnpj>]");
        }

        // DateTime.Parse uses the current culture, so a value like 03/04/1990 may be read
        // day-first or month-first; an unparseable value throws.
        DateTime birthDate = DateTime.Parse(birthDateString);
        RfbQueryResponse response = await this.rfbQueryService.PerformQueryAsync(cpf, birthDate, cnpj);

        Console.WriteLine($"Approved    : {response.Approved}");

        if (response.Approved)
        {
            Console.WriteLine($"Name        : {response.Name}");
            // The organization line is printed only when the response carries a non-empty name.
            if (!string.IsNullOrEmpty(response.OrganizationName))
            {
                Console.WriteLine($"Org. Name   : {response.OrganizationName}");
            }
        }
        else
        {
            Console.WriteLine($"Return Code : {response.ReturnCode}");
            Console.WriteLine($"Failure     : {response.Failure}");
        }
    }
}
