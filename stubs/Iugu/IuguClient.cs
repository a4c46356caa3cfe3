// Stand-in for the NuGet package iugu.net (not served here): the client, request, response and entity
// members the Signer site's Iugu gateway calls, and nothing else. Each call goes to Iugu's REST API
// (IuguClient.BaseUrl, by default https://api.iugu.com/v1) through the HttpClient the caller gives, authenticated with
// the API token as the Basic user; an error answer throws with its errors as a JSON message (StatusCode,
// Message), the shape the site's IuguErrorParser reads.
using System.Net.Http.Headers;
using System.Text;
using iugu.net.Entity;
using iugu.net.Request;
using iugu.net.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace iugu.net.Lib
{
    /// <summary>
    /// Every call goes through SendAsync, which requests BaseUrl plus the path. It sends the token
    /// as the Basic user with an empty password, using the call's own token or else the one set by
    /// Init. Any body is sent as JSON without its null members, and a success answer is read into
    /// the model type. Any other status throws IuguException, whose message errorMessage builds
    /// from the answer's errors member, else its message member, else the raw text when it is not
    /// JSON. BaseUrl and Properties are static, so they hold for every client in the process.
    /// </summary>
    public class IuguClientProperties
    {
        public string ApiKey { get; set; }
    }

    public static class IuguClient
    {
        /// <summary>Iugu's API; another address (a local stand-in, stubs/IuguServer) may be set for the process.</summary>
        public static string BaseUrl { get; set; } = "https://api.iugu.com/v1/";

        public static IuguClientProperties Properties { get; private set; }

        public static void Init(IuguClientProperties properties) => Properties = properties;

        internal static async Task<T> SendAsync<T>(HttpClient client, HttpMethod method, string path, object body = null, string apiToken = null)
        {
            var request = new HttpRequestMessage(method, BaseUrl + path);
            var token = apiToken ?? Properties?.ApiKey ?? "";
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(token + ":")));
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), Encoding.UTF8, "application/json");
            using var response = await client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new IuguException(errorMessage((int)response.StatusCode, text));
            return JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>
        /// The answer's errors as the exception's JSON message: {"StatusCode": n, "Message": the errors by field
        /// as {"Errors": {...}}, else the error text}.
        /// </summary>
        private static string errorMessage(int status, string text)
        {
            JToken message;
            try
            {
                var body = JObject.Parse(text);
                // A 422 answer {"errors":{"zip_code":["…"]}} gives
                // {"StatusCode":422,"Message":{"Errors":{"zip_code":["…"]}}}, while a 401 with
                // {"errors":"Unauthorized"} gives Message "Unauthorized".
                message = body["errors"] is JObject errors ? new JObject { ["Errors"] = errors } : body["errors"] ?? body["message"];
            }
            catch (JsonException)
            {
                message = text;
            }
            return new JObject { ["StatusCode"] = status, ["Message"] = message }.ToString(Formatting.None);
        }
    }

    public class IuguException(string message) : Exception(message);
}

namespace iugu.net
{
    using iugu.net.Lib;

    public class Customer(HttpClient client)
    {
        public Task<CustomerModel> CreateAsync(CustomerRequestMessage request, string customApiToken)
            => IuguClient.SendAsync<CustomerModel>(client, HttpMethod.Post, "customers", request, customApiToken);

        public Task<CustomerModel> PutAsync(string id, CustomerModel model)
            => IuguClient.SendAsync<CustomerModel>(client, HttpMethod.Put, $"customers/{id}", model);

        public Task<CustomerModel> GetAsync(string id)
            => IuguClient.SendAsync<CustomerModel>(client, HttpMethod.Get, $"customers/{id}");
    }

    public class PaymentMethod(string customerId, HttpClient client)
    {
        public Task<PaymentMethodModel> CreateAsync(string description, string token = null)
            => IuguClient.SendAsync<PaymentMethodModel>(client, HttpMethod.Post, $"customers/{customerId}/payment_methods", new { description, token });

        public Task<PaymentMethodModel> GetAsync(string id)
            => IuguClient.SendAsync<PaymentMethodModel>(client, HttpMethod.Get, $"customers/{customerId}/payment_methods/{id}");

        public Task<PaymentMethodModel> DeleteAsync(string id)
            => IuguClient.SendAsync<PaymentMethodModel>(client, HttpMethod.Delete, $"customers/{customerId}/payment_methods/{id}");
    }

    public class Invoice(HttpClient client)
    {
        public Task<InvoiceModel> CreateAsync(InvoiceRequestMessage request)
            => IuguClient.SendAsync<InvoiceModel>(client, HttpMethod.Post, "invoices", request);

        public Task<InvoiceModel> GetAsync(string id)
            => IuguClient.SendAsync<InvoiceModel>(client, HttpMethod.Get, $"invoices/{id}");

        public Task<InvoiceModel> CancelAsync(string id)
            => IuguClient.SendAsync<InvoiceModel>(client, HttpMethod.Put, $"invoices/{id}/cancel");
    }

    public class Charge(HttpClient client)
    {
        public Task<ChargeResponseMessage> CreateAsync(ChargeRequestMessage request)
            => IuguClient.SendAsync<ChargeResponseMessage>(client, HttpMethod.Post, "charge", request);
    }
}

namespace iugu.net.Entity
{
    public class CustomVariables
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class CustomerModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string cpf_cnpj { get; set; }
        [JsonProperty("zip_code")] public string ZipCode { get; set; }
        public int number { get; set; }
        public string complement { get; set; }
        [JsonProperty("street")] public string Street { get; set; }
        [JsonProperty("district")] public string Neighborhood { get; set; }
    }

    public class PaymentMethodData
    {
        public string brand { get; set; }
        [JsonProperty("holder_name")] public string HolderName { get; set; }
        public string display_number { get; set; }
        [JsonProperty("month")] public int Month { get; set; }
        [JsonProperty("year")] public int Year { get; set; }
    }

    public class PaymentMethodModel
    {
        public string id { get; set; }
        public string description { get; set; }
        public PaymentMethodData data { get; set; }
    }

    public class Item
    {
        public string description { get; set; }
        public int quantity { get; set; }
        public int price_cents { get; set; }
    }

    public class AddressModel
    {
        [JsonProperty("zip_code")] public string ZipCode { get; set; }
        [JsonProperty("street")] public string Street { get; set; }
        [JsonProperty("number")] public string Number { get; set; }
        [JsonProperty("district")] public string District { get; set; }
        [JsonProperty("city")] public string City { get; set; }
        [JsonProperty("state")] public string State { get; set; }
        [JsonProperty("country")] public string Country { get; set; }
    }

    public class PayerModel
    {
        [JsonProperty("address")] public AddressModel Address { get; set; }
    }

    public class BankSlipModel
    {
        public string digitable_line { get; set; }
    }

    public class PixModel
    {
        [JsonProperty("qrcode")] public string QrCode { get; set; }
        [JsonProperty("qrcode_text")] public string QrCodeText { get; set; }
    }

    public class InvoiceModel
    {
        public string id { get; set; }
        public string status { get; set; }
        public int total_cents { get; set; }
        public int taxes_paid_cents { get; set; }
        public int? refunded_cents { get; set; }
        public DateTimeOffset? refunded_at_iso { get; set; }
        public DateTimeOffset? paid_at { get; set; }
        [JsonProperty("payment_method")] public string PaymentMethod { get; set; }
        [JsonProperty("bank_slip_pdf_url")] public string BankSlipPdf { get; set; }
        public BankSlipModel bank_slip { get; set; }
        [JsonProperty("pix")] public PixModel Pix { get; set; }
    }
}

namespace iugu.net.Request
{
    using iugu.net.Entity;

    public class CustomerRequestMessage
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("email")] public string Email { get; set; }
        [JsonProperty("cpf_cnpj")] public string CpfOrCnpj { get; set; }
        [JsonProperty("zip_code")] public string ZipCode { get; set; }
        [JsonProperty("number")] public int Number { get; set; }
        [JsonProperty("complement")] public string Complement { get; set; }
        [JsonProperty("street")] public string Street { get; set; }
        [JsonProperty("district")] public string Neighborhood { get; set; }
        [JsonProperty("custom_variables")] public List<CustomVariables> CustomVariables { get; set; }
    }

    public class InvoiceRequestMessage(string email, DateTime dueDate, Item[] items)
    {
        [JsonProperty("email")] public string Email { get; } = email;
        [JsonProperty("due_date")] public string DueDate { get; } = dueDate.ToString("yyyy-MM-dd");
        [JsonProperty("items")] public Item[] Items { get; } = items;
        [JsonProperty("customer_id")] public string CustomerId { get; set; }
        [JsonProperty("payer")] public PayerModel Payer { get; set; }
        [JsonProperty("payable_with")] public List<string> PaymentMethods { get; set; }
    }

    public class ChargeRequestMessage
    {
        [JsonProperty("token")] public string Token { get; set; }
        [JsonProperty("customer_payment_method_id")] public string CustomerPaymentMethodId { get; set; }
        [JsonProperty("customer_id")] public string CustomerId { get; set; }
        [JsonProperty("invoice_id")] public string InvoiceId { get; set; }
    }
}

namespace iugu.net.Response
{
    public class ChargeResponseMessage
    {
        [JsonProperty("success")] public bool Success { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
        [JsonProperty("LR")] public string LrCode { get; set; }
        [JsonProperty("invoice_id")] public string InvoiceId { get; set; }
    }
}
