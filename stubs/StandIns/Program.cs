// Starts the stand-in servers of stubs/ that the served sites' jobs call (the tests start them inside their own
// process), each named on the command line with its values, prints each one's URL and runs until stopped (Ctrl+C):
//   dotnet run --project stubs/StandIns -- <name> [--port N] [--<value> V]... [<name> ...]
//   facetec                    the FaceTec server (stubs/FaceTec), 091
//   timestamp                  an RFC 3161 timestamp authority (stubs/TimestampServer), 091
//   grantid --client-id ID --client-secret SECRET [--user id,username,name,email[,password]]... [--invite id,username,email]...
//                              the Grant ID sign-in server and identity API (stubs/GrantIdServer), 006 and 031
//   rfb [--person cpf,name,ddMMyyyy]... [--organization cnpj,cpf[,cpf]...]...
//                              the Receita Federal registry query (stubs/RfbQueryServer), 006
//   norletra                   the agent biometrics service (stubs/NorletraBioServer), 006
//   saf --client-certificate FILE
//                              the SAF service (stubs/SafServer), 006: HTTPS, accepting only the site's client
//                              certificate (PEM or DER); its server certificate's thumbprint is printed
// Without --port a stand-in takes a free port.
using System.Security.Cryptography.X509Certificates;
using StandIns;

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
            Console.WriteLine($"facetec: {new FaceTecV10Server(port).Url}");
            break;
        case "timestamp":
            Console.WriteLine($"timestamp: {new TimestampServer(port).Url}");
            break;
        case "norletra":
            Console.WriteLine($"norletra: {new NorletraBioServer(port).Url}");
            break;
        case "rfb":
            var rfb = new RfbQueryServer(port);
            foreach (var p in all("person"))
                rfb.WithPerson(p[0], p[1], p[2]);
            foreach (var o in all("organization"))
                rfb.WithOrganization(o[0], o[1..]);
            Console.WriteLine($"rfb: {rfb.Url}");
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
            Console.WriteLine($"grantid: {grantId.Url}");
            break;
        case "saf":
            var saf = new SafServer(X509CertificateLoader.LoadCertificateFromFile(given["client-certificate"].Single()), port);
            Console.WriteLine($"saf: {saf.Url} (server certificate thumbprint {saf.ServerCertificateThumbprint})");
            break;
        default:
            Console.Error.WriteLine($"Unknown stand-in '{name}': facetec, timestamp, grantid, rfb, norletra or saf");
            return 1;
    }
}
Thread.Sleep(Timeout.Infinite);
return 0;
