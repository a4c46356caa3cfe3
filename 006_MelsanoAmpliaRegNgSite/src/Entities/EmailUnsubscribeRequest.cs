/*
 * Records that a normalized email address has opted out of one notification type, storing the type
 * as a short code and the date as UTC.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class EmailUnsubscribeRequest
{
    [Key]
    public int Id { get; set; }

    [Required, MaxLength(200)]
    public string NormalizedEmailAddress { get; set; }

    [NotMapped]
    public NotificationTypes Type { get; set; }

    /// <summary>
    /// Stored form of Type, converted through EnumEncoding on each read and write.
    /// </summary>
    [Required, MaxLength(2)]
    public string TypeCode
    {
        get { return EnumEncoding.GetCode(this.Type); }
        set { this.Type = EnumEncoding.GetValue<NotificationTypes>(value); }
    }

    [NotMapped]
    public DateTimeOffset Date { get; set; }

    public DateTime DateUtc
    {
        get
        {
            return this.Date.UtcDateTime;
        }
        set
        {
            // Wraps the stored value with a zero offset, so it is read back as UTC.
            this.Date = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }
}
