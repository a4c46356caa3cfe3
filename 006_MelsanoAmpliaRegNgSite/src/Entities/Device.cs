using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.Spa.Engine;
using Melsano.Abstractions;

namespace Melsano.AmpliaRegNg.Site.Entities;

/// <summary>
/// A device registered by an agent under a registration authority. It tracks its CSR, its
/// certificate and its audit deadline.
/// </summary>
public class Device : IEntity, IHasId
{
    public Guid Id { get; set; }
    public Guid RegistrationAgentId { get; set; }
    public RegistrationAgent RegistrationAgent { get; set; }
    public Guid RegistrationAuthorityId { get; set; }
    public RegistrationAuthority RegistrationAuthority { get; set; }

    private string alias;
    [Required, MaxLength(100)]
    public string Alias
    {
        get { return alias; }
        set
        {
            alias = value;
            // NormalizedAlias is set only here, so it always follows Alias. A null alias clears
            // both.
            NormalizedAlias = (value == null) ? null : value.DbNormalize();
        }
    }

    /// <summary>
    /// Alias normalizado para localizar duplicados.
    /// </summary>
    [MaxLength(100)]
    public string NormalizedAlias { get; private set; }



    /// <summary>
    /// Thumbprint do CSR associado com esta solicitação.
    /// </summary>
    [Required, MaxLength(64)]
    public string CsrThumbprint { get; set; }

    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public double? Accuracy { get; set; }


    /// <summary>
    /// Thumbprint do certificado digital emitido para este equipamento.
    /// </summary>
    [MaxLength(64)]
    public string CertificateThumbprint { get; set; }

    /// <summary>
    /// ID do certificado na conta Amplia para facilitar o suporte técnico e posterior revogação.
    /// </summary>
    public Guid? AmpliaCertificateId { get; set; }


    public Guid? ServicePlaceId { get; set; }
    public ServicePlace ServicePlace { get; set; }

    [Required, MaxLength(50)]
    public string IpAddress { get; set; }

    [Required, MaxLength(500)]
    public string UserAgent { get; set; }

    /// <summary>
    /// Updates are blocked only for Deleted and Incomplete. Per-action rules are in
    /// CanPerformAction.
    /// </summary>
    [NotMapped]
    public bool CanUpdate => this.Status != DeviceStatus.Deleted && this.Status != DeviceStatus.Incomplete;

    /// <summary>
    /// Renew and Revoke are both allowed only in ReadyForRenewal, and Delete only in
    /// AuthorizedForCertificate. The actions DeviceService performs: approve or reject a pending device, suspend
    /// an active one, disable an active or suspended one, reactivate a suspended one (enable and cancel it
    /// does not perform). Any action not listed throws NotImplementedException.
    /// </summary>
    public bool CanPerformAction(DeviceActionTypes action) => action switch
    {
        DeviceActionTypes.Approve or DeviceActionTypes.Reject => this.Status == DeviceStatus.Pending,
        DeviceActionTypes.Suspend => this.Status == DeviceStatus.Active,
        DeviceActionTypes.Disable => this.Status == DeviceStatus.Active || this.Status == DeviceStatus.Suspended,
        DeviceActionTypes.Reactivate => this.Status == DeviceStatus.Suspended,
        DeviceActionTypes.Enable or DeviceActionTypes.Cancel => false,
        DeviceActionTypes.Delete => this.Status == DeviceStatus.AuthorizedForCertificate,
        DeviceActionTypes.UpdateWithoutCertificateChange => this.Status == DeviceStatus.AuthorizedForCertificate || this.Status == DeviceStatus.WithValidCertificate,
        DeviceActionTypes.UpdateWithRenewCertificate => this.Status == DeviceStatus.WithValidCertificate,
        DeviceActionTypes.Renew => this.Status == DeviceStatus.ReadyForRenewal,
        DeviceActionTypes.Revoke => this.Status == DeviceStatus.ReadyForRenewal,
        _ => throw new NotImplementedException(),
    };

    [NotMapped]
    public DeviceStatus Status { get; set; }

    /// <summary>
    /// Status de cadastro do equipamento.
    /// </summary>
    [MaxLength(3)]
    public string StatusCode
    {
        get
        {
            return EnumEncoding.GetCode(this.Status);
        }
        set
        {
            this.Status = EnumEncoding.GetValue<DeviceStatus>(value);
        }
    }

    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }

    /// <summary>
    /// Data de criação do documento. Ajusta automaticamente a data para + ou -0:00 hora (UTC)
    /// </summary>
    public DateTime CreationDateUtc
    {
        get
        {
            return CreationDate.UtcDateTime;
        }
        set
        {
            // Same UTC rule as CreationDateUtc in CustomerAccount: Local Kind throws unless the
            // machine offset is zero.
            CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }

    [NotMapped]
    public DateTimeOffset UpdateDate { get; set; }

    /// <summary>
    /// Data de modificação do documento. Ajusta automaticamente a data para + ou -0:00 hora (UTC)
    /// </summary>
    public DateTime UpdateDateUtc
    {
        get
        {
            return UpdateDate.UtcDateTime;
        }
        set
        {
            UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }


    /// <summary>
    /// Data em que o certificado foi importado para o cadastro.
    /// </summary>
    [NotMapped]
    public DateTimeOffset? CertificateImportDate { get; set; }

    /// <summary>
    /// Data em que o certificado foi importado para o cadastro, em UTC.
    /// </summary>
    public DateTime? CertificateImportDateUtc
    {
        get
        {
            return this.CertificateImportDate?.UtcDateTime;
        }
        set
        {
            this.CertificateImportDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }
    }

    /// <summary>
    /// Data em que o equipamento foi sinalizado para auditoria.
    /// </summary>
    [NotMapped]
    public DateTimeOffset? AuditDate { get; set; }

    /// <summary>
    /// Data em que o equipamento foi sinalizado para auditoria, em UTC.
    /// </summary>
    public DateTime? AuditDateUtc
    {
        get
        {
            return this.AuditDate?.UtcDateTime;
        }
        set
        {
            this.AuditDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }
    }

    /// <summary>
    /// The due date is midnight on the first day of the month after AuditDate. For example, an
    /// AuditDate on 15 March gives 1 April at 00:00, and 31 December gives 1 January of the next
    /// year.
    /// </summary>
    public DateTimeOffset? GetAuditDueDate()
    {
        if (this.AuditDate == null) return null;
        var day = this.AuditDate.Value;
        // December wraps to January, and the next line moves the year forward.
        var nextMonth = (day.Month == 12) ? 1 : day.Month + 1;
        var nextMonthYear = (day.Month == 12) ? day.Year + 1 : day.Year;
        // The offset is kept from AuditDate. A value loaded from the database has offset zero, so
        // the deadline is UTC midnight.
        return new DateTimeOffset(nextMonthYear, nextMonth, 1, 0, 0, 0, day.Offset);
    }

    /// <summary>
    /// Obtém o status da auditoria de acordo com os parâmetros fornecidos.
    /// </summary>
    public DeviceAuditStatus? GetAuditStatus(ITimeProvider timeProvider, AuditConfig config)
    {
        // A device that was never flagged for audit has no status, which is different from Ok.
        if (this.AuditDate == null) return null;

        var dueDate = GetAuditDueDate();
        // DateTimeOffset comparison uses the instant, so offsets do not matter. The due instant
        // itself already counts as Expired.
        if (timeProvider.Now >= dueDate) return DeviceAuditStatus.Expired;
        // Warning covers the AuditWarningAdvance window before the due instant. For example, a
        // 7-day advance starts the warning 168 hours before midnight on the 1st.
        if (timeProvider.Now >= dueDate - config.AuditWarningAdvance) return DeviceAuditStatus.Warning;
        return DeviceAuditStatus.Ok;
    }

    public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(RegistrationAuthorityId);
    /// <summary>
    /// This is an explicit interface member, so EntityType is reachable only through IEntity.
    /// </summary>
    EntityTypes IEntity.EntityType => EntityTypes.Device;

}
