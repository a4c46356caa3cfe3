/*
 * Links an order id to its sequence number and creation time, persisting the time as a UTC column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Melsano.AmpliaRegNg.Site.Entities;


public class OrderNumber
{
    [Key]
    [Obsolete("Use AppliedSeq instead")]
    public int Seq { get; set; }

    public int AppliedSeq { get; set; }

    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }

    public DateTime CreationDateUtc
    {
        get => CreationDate.UtcDateTime;
        // Reads the stored value back with a zero offset, treating it as UTC.
        set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    public Guid OrderId { get; set; }
}
