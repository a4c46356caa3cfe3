// Starts the stand-in servers of stubs/ that the served sites' jobs call (the tests start them inside their own
// process), each named on the command line with its values, prints each one's URL and runs until stopped (Ctrl+C):
//   dotnet run --project stubs/StandIns -- <name> [--port N] [--<value> V]... [<name> ...]
//   facetec                    the FaceTec server (stubs/FaceTec), 091
//   timestamp                  an RFC 3161 timestamp authority (stubs/TimestampServer), 091
//   grantid --client-id ID --client-secret SECRET [--user id,username,name,email[,password]]... [--invite id,username,email]...
//                              the Grant ID sign-in server and identity API (stubs/GrantIdServer), 006, 031 and 091
//   rfb [--person cpf,name,ddMMyyyy]... [--organization cnpj,cpf[,cpf]...]...
//                              the Receita Federal registry query (stubs/RfbQueryServer), 006
//   norletra                   the agent biometrics service (stubs/NorletraBioServer), 006
//   saf --client-certificate FILE
//                              the SAF service (stubs/SafServer), 006: HTTPS, accepting only the site's client
//                              certificate (PEM or DER); its server certificate's thumbprint is printed
//   sendgrid [--folder DIR]    SendGrid's mail API (stubs/SendGridServer), 031: prints each mail and saves its
//                              attachments in DIR (without it, a new temporary folder, printed)
// Without --port a stand-in takes a free port.
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using StandIns;

var started = new List<IDisposable>();
for (var i = 0; i < args.Length;)
{
    var name = args[i++];
    var values = new List<(string key, string value)>();
    for (; i + 1 < args.Length && args[i].StartsWith("--"); i += 2)
        values.Add((args[i][2..], args[i + 1]));
    var given = values.ToLookup(v => v.key, v => v.value);
    var port = int.Parse(given["port"].FirstOrDefault() ?? "0");
    IEnumerable<string[]> all(string key) => given[key].Select(v => v.Split(','));
    switch (name)
    {
        case "facetec":
            started.Add(new FaceTecV10Server(port));
            break;
        case "timestamp":
            started.Add(new TimestampServer(port));
            break;
        case "norletra":
            started.Add(new NorletraBioServer(port));
            break;
        case "rfb":
            var rfb = new RfbQueryServer(port);
            foreach (var p in all("person"))
                rfb.WithPerson(p[0], p[1], p[2]);
            foreach (var o in all("organization"))
                rfb.WithOrganization(o[0], o[1..]);
            started.Add(rfb);
            break;
        case "grantid":
            var passwords = new Dictionary<string, string>();
            var grantId = new GrantIdServer(given["client-id"].Single(), given["client-secret"].Single(), passwords, port);
            foreach (var u in all("user"))
            {
                grantId.AddUser(u[0], u[1], u[2], u[3]);
                if (u.Length > 4)
                    passwords[u[1]] = u[4];
            }
            foreach (var v in all("invite"))
                grantId.Invite(v[0], v[1], v[2]);
            started.Add(grantId);
            break;
        case "saf":
            started.Add(new SafServer(X509CertificateLoader.LoadCertificateFromFile(given["client-certificate"].Single()), port));
            break;
        case "sendgrid":
            started.Add(new SendGridServer(given["folder"].SingleOrDefault() ?? Directory.CreateTempSubdirectory("sendgrid").FullName, port));
            break;
        default:
            Console.Error.WriteLine($"Unknown stand-in '{name}': facetec, timestamp, grantid, rfb, norletra, saf or sendgrid");
            started.ForEach(s => s.Dispose());
            return 1;
    }
    Console.WriteLine(started[^1] switch
    {
        SafServer saf => $"saf: {saf.Url} (server certificate thumbprint {saf.ServerCertificateThumbprint})",
        SendGridServer sendGrid => $"sendgrid: {sendGrid.Url} (attachments saved in {sendGrid.Folder})",
        var server => $"{name}: {((StandInServer)server).Url}",
    });
}

// SAF's web host takes Ctrl+C and SIGTERM for itself: the stand-ins are stopped here on either
using var stop = new ManualResetEventSlim();
using var onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, _ => stop.Set());
using var onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, _ => stop.Set());
stop.Wait();
started.ForEach(s => s.Dispose());
return 0;
