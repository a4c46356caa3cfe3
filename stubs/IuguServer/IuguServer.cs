// Stand-in for the Iugu payment gateway's REST API (a payment gateway, not here) for the iugu.net stand-in
// (stubs/Iugu) the Signer site's Iugu gateway and credential check call: checks the API token (Basic user) and
// the account it belongs to, keeps the customers (and lists them),
// their cards (from a card token), the invoices it issues (a bank slip PDF and a Pix QR code it serves) and
// their cancelling. Nothing is ever paid by the gateway: invoices stay pending and every card charge is
// refused (LR 51); only the test's own call MarkPaid sets an invoice paid.
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIns;

/// <summary>
/// Respond drops the empty first segment of the path and matches on the HTTP method and the
/// segments. The bank slip and QR downloads are served before the token check, and every other
/// route needs the exact Basic header built from the API token. Customers, cards and invoices live
/// in dictionaries under generated upper-case GUIDs. Cards are keyed "customer/card", so a card is
/// found only through its owner. An invoice's total_cents sums price_cents × quantity, so 2 × 1500
/// plus 1 × 990 gives 3990. The account route answers only for the accountId given.
/// </summary>
public sealed class IuguServer : StandInServer
{
    private readonly string basicToken;
    private readonly string accountId;
    private readonly Dictionary<string, JObject> customers = new();
    private readonly Dictionary<string, JObject> cards = new();
    private readonly Dictionary<string, JObject> invoices = new();

    public IuguServer(string apiToken, string accountId = null)
    {
        basicToken = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(apiToken + ":"));
        this.accountId = accountId;
    }

    /// <summary>A test's own call: the invoice is paid in full by the given method (e.g. iugu_pix_test).</summary>
    public void MarkPaid(string invoiceId, string paymentMethod)
    {
        lock (Calls)
        {
            var invoice = invoices[invoiceId];
            invoice["status"] = "paid";
            invoice["paid_at"] = DateTimeOffset.UtcNow.ToString("o");
            invoice["payment_method"] = paymentMethod;
            invoice["taxes_paid_cents"] = 0;
        }
    }

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        var path = request.Url!.AbsolutePath.TrimEnd('/').Split('/').Skip(1).ToArray();
        // The bank slip and the QR code are downloads without the token, as the gateway's public links are.
        if (path is ["v1", "invoices", var slipId, "bank_slip.pdf"] && invoices.ContainsKey(slipId))
            return new Answer(200, "application/pdf", Encoding.ASCII.GetBytes($"%PDF-1.4\n% bank slip of invoice {slipId}\n%%EOF\n"));
        if (path is ["v1", "invoices", var qrId, "qrcode.png"] && invoices.TryGetValue(qrId, out var qrInvoice))
            return new Answer(200, "image/png", Encoding.UTF8.GetBytes((string)qrInvoice["pix"]!["qrcode_text"]!));
        if (request.Headers["Authorization"] != basicToken)
            return Json(401, new JObject { ["errors"] = "Unauthorized" });
        var data = body.Length > 0 ? JObject.Parse(Text(body)) : new JObject();
        switch (request.HttpMethod, path)
        {
            case ("POST", ["v1", "customers"]):
                if (string.IsNullOrEmpty((string)data["zip_code"]))
                    return Json(422, new JObject { ["errors"] = new JObject { ["zip_code"] = new JArray("não pode ficar em branco") } });
                data["id"] = Guid.NewGuid().ToString("N").ToUpperInvariant();
                customers[(string)data["id"]!] = data;
                return Json(200, data);
            case ("GET", ["v1", "customers"]):
                var limit = int.TryParse(request.QueryString["limit"], out var l) ? l : 100;
                return Json(200, new JObject { ["items"] = new JArray(customers.Values.Take(limit)), ["totalItems"] = customers.Count });
            case ("GET", ["v1", "accounts", var account]) when account == accountId:
                return Json(200, new JObject { ["id"] = accountId });
            case ("GET" or "PUT", ["v1", "customers", var id]):
                if (!customers.TryGetValue(id, out var customer))
                    return Json(404, new JObject { ["errors"] = "Customer Not Found" });
                if (request.HttpMethod == "PUT")
                    customer.Merge(data, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Ignore });
                return Json(200, customer);
            case ("POST", ["v1", "customers", var owner, "payment_methods"]) when customers.ContainsKey(owner):
                var token = (string)data["token"];
                if (string.IsNullOrEmpty(token))
                    return Json(422, new JObject { ["errors"] = "token não é válido" });
                var card = new JObject
                {
                    ["id"] = Guid.NewGuid().ToString("N").ToUpperInvariant(),
                    ["description"] = data["description"],
                    ["data"] = new JObject { ["brand"] = "VISA", ["holder_name"] = "TOKEN HOLDER", ["display_number"] = "XXXX-XXXX-XXXX-" + token[^Math.Min(4, token.Length)..], ["month"] = 12, ["year"] = DateTime.UtcNow.Year + 2 },
                };
                cards[$"{owner}/{card["id"]}"] = card;
                return Json(200, card);
            case ("GET" or "DELETE", ["v1", "customers", var cardOwner, "payment_methods", var cardId]):
                if (!cards.TryGetValue($"{cardOwner}/{cardId}", out var found))
                    return Json(404, new JObject { ["errors"] = "Payment Method Not Found" });
                if (request.HttpMethod == "DELETE")
                    cards.Remove($"{cardOwner}/{cardId}");
                return Json(200, found);
            case ("POST", ["v1", "invoices"]):
                if (!customers.ContainsKey((string)data["customer_id"] ?? ""))
                    return Json(422, new JObject { ["errors"] = new JObject { ["customer_id"] = new JArray("não encontrado") } });
                var invoiceId = Guid.NewGuid().ToString("N").ToUpperInvariant();
                var invoice = new JObject
                {
                    ["id"] = invoiceId,
                    ["status"] = "pending",
                    ["due_date"] = data["due_date"],
                    ["customer_id"] = data["customer_id"],
                    ["total_cents"] = data["items"]!.Sum(i => (int)i["price_cents"]! * (int)i["quantity"]!),
                    ["bank_slip_pdf_url"] = $"{Url}v1/invoices/{invoiceId}/bank_slip.pdf",
                    ["bank_slip"] = new JObject { ["digitable_line"] = "23790" + new string('0', 42) },
                    ["pix"] = new JObject { ["qrcode"] = $"{Url}v1/invoices/{invoiceId}/qrcode.png", ["qrcode_text"] = $"00020126pix-{invoiceId}" },
                };
                invoices[invoiceId] = invoice;
                return Json(200, invoice);
            case ("GET", ["v1", "invoices", var getId]) when invoices.TryGetValue(getId, out var got):
                return Json(200, got);
            case ("PUT", ["v1", "invoices", var cancelId, "cancel"]) when invoices.TryGetValue(cancelId, out var canceled):
                if ((string)canceled["status"] != "pending")
                    return Json(422, new JObject { ["errors"] = "Fatura não pode ser cancelada" });
                canceled["status"] = "canceled";
                return Json(200, canceled);
            case ("POST", ["v1", "charge"]):
                if (!invoices.TryGetValue((string)data["invoice_id"] ?? "", out var charged))
                    return Json(404, new JObject { ["errors"] = "Invoice Not Found" });
                if ((string)charged["status"] != "pending")
                    return Json(422, new JObject { ["message"] = "Fatura cobrada precisa estar pendente" });
                return Json(200, new JObject { ["success"] = false, ["message"] = "Transação negada", ["LR"] = "51", ["invoice_id"] = charged["id"] });
            default:
                return Json(404, new JObject { ["errors"] = "Not Found" });
        }
    }
}
