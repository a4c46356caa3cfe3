/*
 * Command-line command "init-test-data": it reads a GUID from the first argument, passes it to
 * TestDataInitializer.InitAsync, and prints the name and id of the returned RA and of that RA's
 * certification authority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Commands;

namespace Melsano.AmpliaRegNg.Site.Commands
{
    [Command("init-test-data", "Initializes a CA and RA for testing")]
    public class InitializeTestDataCommand: ICommand
    {
        private readonly TestDataInitializer testDataInitializer;

        public InitializeTestDataCommand(TestDataInitializer testDataInitializer)
        {
            this.testDataInitializer = testDataInitializer;
        }
        
        public async Task RunAsync(List<string> args)
        {
            // Any arguments after the first are ignored, and an empty list stops here before
            // anything is initialized.
            if (args.Count < 1)
            {
                throw new Exception("The Amplia CA Id must be given as argument");
            }

            var strAmpliaCaId = args.First();
            // A value that is not a GUID, such as "abc", fails here, and the message quotes the
            // raw text.
            if (!Guid.TryParse(strAmpliaCaId, out var ampliaCaId))
            {
                throw new Exception($"Bad Amplia CA Id: '{strAmpliaCaId}'");
            }

            var ra = await testDataInitializer.InitAsync(ampliaCaId);

            Console.WriteLine("Test data initialized.");
            Console.WriteLine($"CA: {ra.CertificationAuthority.Name} ({ra.CertificationAuthority.Id})");
            Console.WriteLine($"RA: {ra.Name} ({ra.Id})");
        }
    }
}
