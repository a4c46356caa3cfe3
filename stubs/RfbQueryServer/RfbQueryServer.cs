// Stand-in for the Receita Federal registry query the 006 site calls for a CPF (and a CNPJ) check before
// issuance (RfbQueryService: GET ConsPrev.asp?TipoCert=&CPF=&DataNasc=[&CNPJ=], a plain-text answer whose first
// two characters are the result code, "00" then the holder's name, any other code then the reason). It answers
// from the people and organizations it is given; it holds no registry data of its own.
using System.Net;

namespace StandIns;

public sealed class RfbQueryServer : StandInServer
{
    private readonly Dictionary<string, (string name, string birthDate)> people = new();
    private readonly Dictionary<string, HashSet<string>> organizationMembers = new();

    public RfbQueryServer(int port = 0) : base(port) { }

    /// <summary>A person the registry knows, birth date as the query sends it (ddMMyyyy).</summary>
    public RfbQueryServer WithPerson(string cpf, string name, string birthDate)
    {
        people[cpf] = (name, birthDate);
        return this;
    }

    /// <summary>An organization whose responsible persons are the given CPFs.</summary>
    public RfbQueryServer WithOrganization(string cnpj, params string[] responsibleCpfs)
    {
        organizationMembers[cnpj] = new HashSet<string>(responsibleCpfs);
        return this;
    }

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        if (request.HttpMethod != "GET" || !request.Url!.AbsolutePath.EndsWith("/ConsPrev.asp", StringComparison.OrdinalIgnoreCase))
            return new(404, "text/plain", Array.Empty<byte>());

        var query = request.QueryString;
        var cpf = query["CPF"];
        var birthDate = query["DataNasc"];
        if (string.IsNullOrEmpty(cpf) || string.IsNullOrEmpty(birthDate))
            return text("02Parametros obrigatorios ausentes");
        if (query["TipoCert"] == "2")
        {
            var cnpj = query["CNPJ"];
            if (string.IsNullOrEmpty(cnpj) || !organizationMembers.TryGetValue(cnpj, out var members))
                return text("03CNPJ inexistente");
            if (!members.Contains(cpf))
                return text("04CPF nao e responsavel pelo CNPJ");
        }
        if (!people.TryGetValue(cpf, out var person))
            return text("05CPF inexistente");
        if (person.birthDate != birthDate)
            return text("06Data de nascimento nao confere");
        return text("00" + person.name);
    }

    private static Answer text(string content) => new(200, "text/plain", System.Text.Encoding.ASCII.GetBytes(content));
}
