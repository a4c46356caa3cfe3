/*
 * Fetches the mobile diagnostic code seed from SecretService and prints it as Base32 with the
 * trailing '=' padding removed; the arguments are ignored.
 */
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine.Commands;
using OtpNet;

namespace Melsano.Psc.Site.Commands
{
    [Command("get-mobile-diag-seed", "Get the mobile diagnostic code seed")]
    public class GetMobileDiagnosticSeed : ICommand
    {
        private readonly SecretService secretService;

        public GetMobileDiagnosticSeed(SecretService secretService)
        {
            this.secretService = secretService;
        }

        public async Task RunAsync(List<string> args)
        {
            Console.WriteLine("Getting seed...");

            var seedBytes = await this.secretService.GetMobileDiagnosticCodeSeedAsync();
            // Example: a 16-byte seed encodes to 26 characters plus six '=' pads, which leaves 26
            // characters.
            var seed32 = Base32Encoding.ToString(seedBytes).Replace("=", "");

            Console.WriteLine("\r\nMobile diagnostic seed (base32): " + seed32);
        }
    }
}
