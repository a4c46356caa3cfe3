using Melsano.Amplia.Api;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.Spa.Engine;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities;


/// <summary>
/// Order for the Brazilian certificate format. The typed accessors below cast the base Holder and
/// Type, so those must hold the Brazil-specific subclasses.
/// </summary>
public class BrazilOrder : Order
{
    public override CertificateFormats CertificateFormat => CertificateFormats.OurBrazilianCertificate;
    /// <summary>
    /// NotMapped keeps EF from treating this as a navigation. A Holder of another subclass throws
    /// InvalidCastException, while a null Holder gives null.
    /// </summary>
    [NotMapped]
    public BrazilHolder TypedHolder => (BrazilHolder)Holder;
    [NotMapped]
    public BrazilCertificateType TypedCertificateType => (BrazilCertificateType)Type;

    [NotMapped]
    public DataValidResponseTypes? DataValidResponseType { get; set; }
    /// <summary>
    /// This is the persisted column for DataValidResponseType. Null round-trips as null, and an
    /// encoded code longer than 8 characters will not fit the column.
    /// </summary>
    [MaxLength(8)]
    public string? DataValidResponseTypeCode
    {
        get => DataValidResponseType == null ? null : EnumEncoding.GetCode(DataValidResponseType.Value);
        set => DataValidResponseType = value == null ? null : EnumEncoding.GetValue<DataValidResponseTypes>(value);
    }

    /// <summary>
    /// Indicates whether the user has initiated the process, through the web interface, of cancelling his own solicitation
    /// </summary>
    public bool TcnCancellationStarted { get; set; }

    /// <summary>
    /// Whether the user has informed, through the web interface, that he owns a CNH
    /// </summary>
    public bool? HolderHasCnh { get; set; }

    /// <summary>
    /// Date of user's biometric data when retrieved from the NorleTra PSBio API
    /// </summary>
    [NotMapped]
    public DateTimeOffset? NorletraPSBioDate { get; set; }
    /// <summary>
    /// Stored as a UTC DateTime, so the instant is kept but not the offset. A value set at -03:00
    /// reads back as the same instant at +00:00.
    /// </summary>
    public DateTime? NorletraPSBioDateUtc
    {
        get => NorletraPSBioDate?.UtcDateTime;
        // A Local-kind DateTime whose local offset is not zero makes the DateTimeOffset
        // constructor throw, so values assigned here should be UTC or Unspecified.
        set => NorletraPSBioDate = value != null ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
    }

    /// <summary>
    /// Source of user's biometric data when retrieved from the NorleTra PSBio API
    /// </summary>
    [NotMapped]
    public NorletraPSBioSources? NorletraPSBioSource { get; set; }

    /// <summary>
    /// Persisted code for NorletraPSBioSource. Every NorletraPSBioSources code must fit in 2 characters.
    /// </summary>
    [MaxLength(2)]
    public string? NorletraPSBioSourceCode
    {
        get => NorletraPSBioSource == null ? null : EnumEncoding.GetCode(NorletraPSBioSource.Value);
        set => NorletraPSBioSource = value == null ? null : EnumEncoding.GetValue<NorletraPSBioSources>(value);
    }

    /// <summary>
    /// TCN of the collection at NorleTra PSBio, identifying that this order has non-empty biometric data in that service
    /// </summary>
    [MaxLength(50)]
    public string? NorletraPSBioTcn { get; set; }

    /// <summary>
    /// IDN of the collection at NorleTra PSBio, identifying that this order has non-empty biometric data in that service
    /// </summary>
    [MaxLength(100)]
    public string? NorletraPSBioIdn { get; set; }

    /// <summary>
    /// The local id of the blob where the information for this user's biometric data,
    /// when retrieved from NorleTra PSBio (the contents of a <see cref="NorletraPSBioUserData"/>)
    /// is stored in binary format.
    /// </summary>
    public Guid? NorletraPSBioDataBlobId { get; set; }

    /// <summary>
    /// The local id of the blob where the information for this user's biometric data concerning the related CPF already existing,
    /// when retrieved from NorleTra PSBio (the contents of a <see cref="NorletraPSBioUserData"/>)
    /// is stored in binary format.
    /// </summary>
    public Guid? NorletraPSBioCpfExistsDataBlobId { get; set; }

    /// <summary>
    /// Status of user's biometric data when first retrieved from the NorleTra PSBio API.
    /// The presence of this value by itself does not indicate that the user actually has biometric data present or not,
    /// since <see cref="NorletraPSBioTcn"/> and <see cref="NorletraPSBioIdn"/> must also be inspected for non-nullness.
    /// The actual status of the biometric data after being updatd from the PSBio service, which is in essence
    /// simply the last known value, shall be found in <see cref="NorletraPSBioRelatedTransactionStatus"/>, while this property
    /// retains the value first retrieved from the service for audit purposes.
    /// </summary>
    [NotMapped]
    public NorletraPSBioStatusModel? NorletraPSBioStatus { get; set; }


    /// <summary>
    /// JSON-serialization of <see cref="NorletraPSBioStatus"/> at the time the data is first retrieved
    /// from the NorleTra PSBio service.
    /// </summary>
    public string? NorletraPSBioStatusJson
    {
        // The getter serializes again on each read. Changes made inside the model object therefore
        // reach the column whenever EF reads this property.
        get => NorletraPSBioStatus == null ? null : JsonConvert.SerializeObject(NorletraPSBioStatus);
        // Both null and an empty string load as a null status.
        set => NorletraPSBioStatus = string.IsNullOrEmpty(value) ? null : JsonConvert.DeserializeObject<NorletraPSBioStatusModel>(value);
    }

    /// <summary>
    /// Operation associated with the biometric data when first retrieved from the NorleTra PSBio API.
    /// The presence of this value by itself does not indicate that the user already has biometric data present or not,
    /// since <see cref="NorletraPSBioTcn"/> and <see cref="NorletraPSBioIdn"/> must also be inspected for non-nullness.
    /// </summary>
    [NotMapped]
    public NorletraPSBioOperationTypes? NorletraPSBioOperation { get; set; }

    /// <summary>
    /// Persisted code for NorletraPSBioOperation. Operation codes must fit in 4 characters.
    /// </summary>
    [MaxLength(4)]
    public string? NorletraPSBioOperationCode
    {
        get => NorletraPSBioOperation == null ? null : EnumEncoding.GetCode(NorletraPSBioOperation.Value);
        set => NorletraPSBioOperation = value == null ? null : EnumEncoding.GetValue<NorletraPSBioOperationTypes>(value);
    }

    /// <summary>
    /// TCN of biometric data that may have been retrieved from NorleTra PSBio.
    /// In the case of cancellation operations, this will refer to a collection initiated for cancellation,
    /// and the data entered in that collection will be copied over to the related record identified by this TCN.
    /// </summary>
    [MaxLength(50)]
    public string? NorletraPSBioRelatedTransactionTcn { get; set; }

    /// <summary>
    /// Status of biometric data that may have been retrieved from NorleTra PSBio
    /// at the NorleTra PSBio "somewhere else" identified by <see cref="NorletraPSBioRelatedTransactionTcn"/>.
    /// If this is non-empty, then this is the reference status that should
    /// be used to determine whether biometric data is actually present in NorleTra PSBio.
    /// For cancellation operations, operations to be made by the registrar after
    /// a cancellation has been processed shall leave this value untouched, since the data
    /// is in effect being (logically) deleted even if it is still in the table.
    /// </summary>
    [NotMapped]
    public NorletraPSBioStatusModel? NorletraPSBioRelatedTransactionStatus { get; set; }


    /// <summary>
    /// JSON-serialization of <see cref="NorletraPSBioRelatedTransactionStatus"/>.
    /// </summary>
    public string? NorletraPSBioRelatedTransactionStatusJson
    {
        // Same storage scheme as NorletraPSBioStatusJson. Because of the getter, an empty related
        // status is written as null, never as an empty string.
        get => NorletraPSBioRelatedTransactionStatus == null ? null : JsonConvert.SerializeObject(NorletraPSBioRelatedTransactionStatus);
        set => NorletraPSBioRelatedTransactionStatus = string.IsNullOrEmpty(value) ? null : JsonConvert.DeserializeObject<NorletraPSBioStatusModel>(value);
    }

    /// <summary>
    /// Operation associated with biometric data that may have been retrieved from NorleTra PSBio.
    /// </summary>
    [NotMapped]
    public NorletraPSBioOperationTypes? NorletraPSBioRelatedTransactionOperation { get; set; }

    /// <summary>
    /// Persisted code for NorletraPSBioRelatedTransactionOperation, limited to 4 characters like
    /// NorletraPSBioOperationCode.
    /// </summary>
    [MaxLength(4)]
    public string? NorletraPSBioRelatedTransactionOperationCode
    {
        get => NorletraPSBioRelatedTransactionOperation == null ? null : EnumEncoding.GetCode(NorletraPSBioRelatedTransactionOperation.Value);
        set => NorletraPSBioRelatedTransactionOperation = value == null ? null : EnumEncoding.GetValue<NorletraPSBioOperationTypes>(value);
    }


    /// <summary>
    /// Returns the "real" operation associated that resulted in the biometric data stored by operations of this order,
    /// i.e. <see cref="NorletraPSBioRelatedTransactionOperation"/> if set, or <see cref="NorletraPSBioOperation"/> otherwise.
    /// </summary>
    public NorletraPSBioOperationTypes? GetResolvedNorletraPSBioOperation() => NorletraPSBioRelatedTransactionOperation ?? NorletraPSBioOperation;

    /// <summary>
    /// Returns the "real" status associated with the biometric data stored by operations of this order,
    /// i.e. <see cref="NorletraPSBioRelatedTransactionStatus"/> if set, or <see cref="NorletraPSBioStatus"/> otherwise,
    /// converted to an entry of <see cref="BiometricCollectionStatus"/>
    /// </summary>
    public BiometricCollectionStatus? GetResolvedNorletraPSBioStatus() =>
        (NorletraPSBioRelatedTransactionStatus ?? NorletraPSBioStatus)?.ToBiometricCollectionStatus();


    /// <summary>
    /// Whether the holder opted to also upload a CNH instead of skipping that
    /// </summary>
    public bool CnhUploaded { get; set; }
}
