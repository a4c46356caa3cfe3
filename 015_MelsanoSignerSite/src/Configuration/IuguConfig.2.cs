/*
 * Holds Iugu account, token and webhook settings, and splits the comma-separated payment method
 * list into a list.
 */
namespace Melsano.Signer.Site.Configuration;

public class IuguConfig
{
    public string AccountId { get; set; }
    
    public bool TestMode { get; set; }
    
    public string ApiToken { get; set; }
    
    public string WebhooksAuthKey { get; set; }
    
    public string PaymentMethods { get; set; } = "credit_card,bank_slip,pix";
    
    public int CloseInvoiceJobDelayInSeconds { get; set; } = 3;
}
public static class IuguConfigExtensions
{
    public static List<string> GetPaymentMethods(this IuguConfig config)
    {
        // A null value gives an empty list, and each piece is trimmed after the split, so
        // "credit_card, pix" gives two entries.
        return (config.PaymentMethods ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(a => a.Trim())
            .ToList();
    }
}
