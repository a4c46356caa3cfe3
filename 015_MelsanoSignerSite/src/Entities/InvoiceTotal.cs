using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Quantity of one transaction type within an invoice, counted separately for regular and trial
/// usage.
/// </summary>
public class InvoiceTotal
{

    public Guid Id { get; set; }

    /// <summary>
    /// Type of the transaction
    /// </summary>
    [NotMapped]
    public TransactionTypes TransactionType {get;set;}
    /// <summary>
    /// Code of the transaction
    /// </summary>
    [Required]
    [MaxLength(6)]
    public string TransactionTypeCode 
    { 
        // Only TransactionTypeCode is persisted; TransactionType is rebuilt from it when the
        // entity is materialized.
        get => EnumEncoding.GetCode(TransactionType);
        set => TransactionType = EnumEncoding.GetValue<TransactionTypes>(value);     
    }
    
    /// <summary>
    /// Total of quantity per transaction
    /// </summary>
    public int Total { get; set; }

    /// <summary>
    /// Total of quantity per transaction in trial period
    /// </summary>
    public int TotalInTrialPeriod { get; set; }

    public int InvoiceId { get; set; }
    public Invoice Invoice {get; set;}
}
