using System;
using System.Collections.Generic;
using Melsano.Spa.Engine;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// Face-to-document matching session. The provider and failure enums are persisted through
    /// short nullable code columns.
    /// </summary>
    public class BioIdentificationDocumentFaceMatchingSession : Entities.BioSession
    {
        public override TelreTo.Api.BioSessionTypes Type => TelreTo.Api.BioSessionTypes.IdentificationDocumentFaceMatching;

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.IdentificationDocumentFaceMatchingProviders? Provider { get; set; }
        [System.ComponentModel.DataAnnotations.MaxLength(8)]
        public string IdfmProviderCode
        {
            // Null when no provider is set; unlike the failure codes on the other session types,
            // this column has no Required attribute, so NULL is stored directly.
            get => Provider?.GetCode();
            // A null code clears the provider. Other text is passed to GetValue untrimmed.
            set => Provider = value?.GetValue<TelreTo.Api.IdentificationDocumentFaceMatchingProviders>();
        }

        /// <summary>
        /// If the subject face image was provided by ID (more detains below), the ID of the image will be stored here.
        /// </summary>
        public Guid? SubjectFaceImageId { get; set; }
        /// <summary>
        /// If the subject face image was provided by ID (more detains below), the image will be stored here.
        /// </summary>
        public BioSubjectFaceImage SubjectFaceImage { get; set; }

        /// <summary>
        /// If the FaceTec FaceMap was provided by ID (more detains below), the ID of the face map will be stored here.
        /// </summary>
        public Guid? FaceMapId { get; set; }
        /// <summary>
        /// If the FaceTec FaceMap was provided by ID (more detains below), the face map will be stored here.
        /// </summary>
        public FaceTecFaceMap FaceMap { get; set; }

        /// <summary>
        /// If the identification document was provided by ID (more detains below), the ID of the document will be stored here.
        /// </summary>
        public Guid? IdentificationDocumentId { get; set; }
        /// <summary>
        /// If the identification document was provided by ID (more detains below), the document information (for documents
        /// with image or not, but not for documents in PDF) will be stored here.
        /// </summary>
        public BioIdentificationDocument IdentificationDocument { get; set; }

        /// <summary>
        /// Compared against ResultMatchLevel to decide the outcome of the match.
        /// </summary>
        public int MinMatchLevel { get; set; }

        /// <summary>
        /// Null until a match result has been produced.
        /// </summary>
        public int? ResultMatchLevel { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.DocumentFaceMatchingFailures? Failure { get; set; }
        [System.ComponentModel.DataAnnotations.MaxLength(8)]
        public string IdfmFailureCode
        {
            // Nullable column: no failure is stored as NULL, not as an empty string.
            get => Failure?.GetCode();
            set => Failure = value?.GetValue<TelreTo.Api.DocumentFaceMatchingFailures>();
        }
    }
}
namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// Identification session. The failure code uses an empty-string sentinel because its column is
    /// Required.
    /// </summary>
    public class BioIdentificationSession : Entities.BioSession, Classes.Bio.IFaceLivenessSession
    {
        public override TelreTo.Api.BioSessionTypes Type => TelreTo.Api.BioSessionTypes.Identification;

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.FaceLivenessProviders? FaceLivenessProvider { get; set; }
        [System.ComponentModel.DataAnnotations.MaxLength(8)]
        [System.ComponentModel.DataAnnotations.Schema.Column("FaceLivenessProviderCode")]
        public string FaceLivenessProviderCode
        {
            // Nullable column shared by name with BioLivenessSession, so both subclasses map to
            // the same "FaceLivenessProviderCode" column.
            get => FaceLivenessProvider?.GetCode();
            set => FaceLivenessProvider = value?.GetValue<TelreTo.Api.FaceLivenessProviders>();
        }


        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.BioIdentificationFailures? Failure { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(8)]
        [System.ComponentModel.DataAnnotations.Schema.Column("IdentificationFailureCode")]
        public string FailureCode
        {
            // Never returns null, because the backing column is Required; "no failure" is written
            // as an empty string.
            get
            {
                if (Failure != null)
                    return Failure.Value.GetCode();
                else
                    return string.Empty;
            }
            // The column is Required, so a missing failure is stored as an empty string rather
            // than NULL; the setter maps empty or whitespace back to null and trims padding before
            // looking up the enum.
            set
            {
                if (false == string.IsNullOrWhiteSpace(value))
                    this.Failure = value.Trim().GetValue<TelreTo.Api.BioIdentificationFailures>();
                else
                    this.Failure = null;
            }
        }

        /// <summary>
        /// If a subject was identified, the ID of the subject shoud be here.
        /// </summary>
        public Guid? IdentifiedSubjectId { get; set; }
        /// <summary>
        /// If a subject was identified, the subject instance shoud be here.
        /// </summary>
        public BioSubject IdentifiedSubject { get; set; }

        /// <summary>
        /// The ID of the record in the AbisLogEntry table describing the best match, if a candidate was identified.
        /// </summary>
        public Guid? BestMatchId { get; set; }
        /// <summary>
        /// If a subject produced a candidate, the AbisLogEntry table describing thhe best match will be heere.
        /// </summary>
        public FaceTecAbisMatch BestMatch { get; set; }

        /// <summary>
        /// Null when no match result is recorded.
        /// </summary>
        public int? MatchLevel { get; set; }
    }
}
namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// Liveness session. It shares the provider column name with BioIdentificationSession.
    /// </summary>
    public class BioLivenessSession : Entities.BioSession, Classes.Bio.IFaceLivenessSession
    {
        public override TelreTo.Api.BioSessionTypes Type => TelreTo.Api.BioSessionTypes.Liveness;

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.FaceLivenessProviders? FaceLivenessProvider { get; set; }
        /// <summary>
        /// Same column name as in BioIdentificationSession, so both session types share a single
        /// provider column.
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(8)]
        [System.ComponentModel.DataAnnotations.Schema.Column("FaceLivenessProviderCode")]
        public string FaceLivenessProviderCode
        {
            get => FaceLivenessProvider?.GetCode();
            set => FaceLivenessProvider = value?.GetValue<TelreTo.Api.FaceLivenessProviders>();
        }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.BioLivenessFailures? Failure { get; set; }
        /// <summary>
        /// Required with an empty-string sentinel: a session without a failure still satisfies the
        /// constraint.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(8)]
        [System.ComponentModel.DataAnnotations.Schema.Column("LivenessFailureCode")]
        public string FailureCode
        {
            get
            {
                if (Failure != null)
                    return Failure.Value.GetCode();
                else
                    return string.Empty;
            }
            // Whitespace-only input clears the failure instead of failing the enum lookup, so rows
            // saved by the getter above read back as null.
            set
            {
                if (false == string.IsNullOrWhiteSpace(value))
                    this.Failure = value.Trim().GetValue<TelreTo.Api.BioLivenessFailures>();
                else
                    this.Failure = null;
            }
        }
    }
}
namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// A Bio Session.
    /// </summary>
    public abstract class BioSession
    {
        /// <summary>
        /// The type of the Bio session.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public abstract Melsano.TelreTo.Api.BioSessionTypes Type { get; }

        /// <summary>
        /// The ID of the session.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key, System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        /// <summary>    
        /// This purpose of this field is to support possible breaking changes in the TelreTo API behaviors. It is
        /// recommended that all cliets report their systems' versions while making requests. (The system version refers
        /// to the version of the system that is using this API and not the version of the API itself, e.g., for a web site
        /// the system version should be something like "1.0.0", not the version of TelreTo)
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(Melsano.TelreTo.Site.Classes.Constants.ProductVersionMaxLength)]
        public string SystemVersion { get; set; }
        [System.ComponentModel.DataAnnotations.MaxLength(Melsano.TelreTo.Site.Classes.Constants.ProductVersionMaxLength)]
        public string ClientVersion { get; set; }

        public Guid? AgentId { get; set; }
        public Agent Agent { get; set; }

        public Subscription Subscription { get; set; }
        public Guid SubscriptionId { get; set; }
        /// <summary>
        /// Built fresh on every access from SubscriptionId; it is not stored.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public Melsano.Spa.Engine.SubscriptionSpecifier SubscriptionSpecifier => new Melsano.Spa.Engine.SubscriptionSpecifier(this.SubscriptionId);


        /// <summary>
        /// The discriminator column: the getter writes the subclass's own Type code, and the setter
        /// rejects a mismatched code on load.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(8)]
        public string TypeCode
        {
            get => Type.GetCode();
            set
            {
                // Type is fixed by the subclass, so the stored code is only checked, never
                // applied; loading a row whose code belongs to another subclass throws here.
                if (value.GetValue<TelreTo.Api.BioSessionTypes>() != this.Type)
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// This is actually optional and exists two have some way of informing the subject that is being identified by these settings.
        /// <para>
        /// If using this setting, a subject "key" containing the specified value will be added to the map with the moreKeys.
        /// </para>
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(200)]
        public string SubjectIdentifier { get; set; }
        /// <summary>
        /// The host name (and port, if non-standard) of the HTTPS domain that should receive the CORS response.
        /// <para>
        /// Please refer to the <a href="https://en.wikipedia.org/wiki/Cross-origin_resource_sharing">CORS entry on Wikipedia</a> for more information.
        /// </para>
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(200)]
        public string TrustedOrigin { get; set; }
        /// <summary>
        /// If configured, the interface will redirect to the specified URL when the session is ended (for any reason),
        /// with two GET parameters appended: <c>telreToStatus</c> (<c>complete</c> or <c>abort</c>) and
        /// <c>telreToToken</c> (the session token).
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(1024)]
        public string ReturnUrl { get; set; }

        /// <summary>
        /// Whether the API should automatically perform a face-matching operation at the end of the subject's data acquisition,
        /// comparing their face with their image present on an identification document and failing the session in case there is no match.
        /// <para>
        /// Sessions which are not configured like this should be finished manually through the faceMatchToDocument complete call.
        /// </para>
        /// </summary>
        public bool? MatchFaceToDocument { get; set; }
        /// <summary>
        /// If having the API perform the identification document face-matching operation, this is the minimum match level, out of 20,
        /// for considering a face-matching operation successful.
        /// </summary>
        public int? MatchFaceToDocumentMinLevel { get; set; }
        /// <summary>
        /// If having the API perform the identification document face-matching operation, this is the match level encountered out of
        /// a 20 point scale (null if the operation was not configured to be performed by the API or if it was configured to run, but
        /// no result was produced, because either the session was aborted or the identification document acquisition failed).
        /// </summary>
        public int? MatchFaceToDocumentMatchedLevel { get; set; }
        /// <summary>
        /// <c>true</c> if <c>matchFaceToDocument</c> was set when the session was created and the face-matching result
        /// was below the minimum level specified or absent (therefore performing the operation internally would produce a failed session).
        /// When this is <c>true</c>, the developer may call <c>faceMatchToDocument</c> in this session to manually perform
        /// the operation, potentially repeating the operation in case a better match is desired before completing this session.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool DocumentFaceMatchFailed => MatchFaceToDocumentMinLevel != null
            && (MatchFaceToDocumentMatchedLevel == null || MatchFaceToDocumentMinLevel > MatchFaceToDocumentMatchedLevel);

        /// <summary>
        /// The interaction method to be used for collecting required information from the subject.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.BioSessionInteractionMethods InteractionMethod { get; set; }
        /// <summary>
        /// The interaction method to be used for collecting required information from the subject.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(8)]
        public string InteractionMethodCode
        {
            // InteractionMethod is non-nullable, so a code is always written; the setter does no
            // trimming or empty check.
            get => InteractionMethod.GetCode();
            set => InteractionMethod = value.GetValue<TelreTo.Api.BioSessionInteractionMethods>();
        }

        /// <summary>
        /// When the first client has connected to the API and started the session.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? DateStarted { get; set; }
        /// <summary>
        /// When the first client has connected to the API and started the session.
        /// </summary>
        public DateTime DateStartedUtc
        {
            // A null start date is stored as DateTime.MinValue (default), since this column is not
            // nullable.
            get => DateStarted?.UtcDateTime ?? default;
            // default is read back as "not started", so a genuine DateTime.MinValue cannot be
            // represented. The stored value is assumed to be UTC and gets a zero offset regardless
            // of its Kind.
            set => DateStarted = value == default ? null : new DateTimeOffset(value, TimeSpan.Zero);
        }
        /// <summary>
        /// When the session was initially created.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset DateCreated { get; set; }
        /// <summary>
        /// When the session was initially created.
        /// </summary>
        public DateTime DateCreatedUtc { get => DateCreated.UtcDateTime; set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero); }
        /// <summary>
        /// <c>true</c> if the session has ended (for any reason), <c>false</c> otherwise.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool IsEnded => DateEnded != null;
        /// <summary>
        /// When the session was ended, regardless of how it ended. Sessions that have not ended yet will have a null value for this field.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? DateEnded { get; set; }
        /// <summary>
        /// When the session was ended, regardless of how it ended. Sessions that have not ended yet will have a null value for this field.
        /// </summary>
        public DateTime DateEndedUtc { get => DateEnded?.UtcDateTime ?? default; set => DateEnded = value == default ? null : new DateTimeOffset(value, TimeSpan.Zero); }
        /// <summary>
        /// <c>true</c> if the session has been successfully completed, <c>false</c> otherwise.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool IsCompleted => DateCompleted != null;
        /// <summary>
        /// When the session was successfully completed (only sessions that have succeeded will have been successfully conpleted). Unsuccessful sessions will have a null value for this field.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? DateCompleted { get; set; }
        /// <summary>
        /// When the session was successfully completed (only sessions that have succeeded will have been successfully conpleted). Unsuccessful sessions will have a null value for this field.
        /// </summary>
        public DateTime DateCompletedUtc { get => DateCompleted?.UtcDateTime ?? default; set => DateCompleted = value == default ? null : new DateTimeOffset(value, TimeSpan.Zero); }

        /// <summary>
        /// <c>true</c> if the session has expired, <c>false</c> otherwise.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool IsExpired => DateExpired != null;
        /// <summary>
        /// When the session expired, regardless of how it ended. Sessions that have not expired yet will have a null value for this field.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? DateExpired { get; set; }
        /// <summary>
        /// When the session expired, regardless of how it ended. Sessions that have not expired yet will have a null value for this field.
        /// </summary>
        public DateTime DateExpiredUtc { get => DateExpired?.UtcDateTime ?? default; set => DateExpired = value == default ? null : new DateTimeOffset(value, TimeSpan.Zero); }
        /// <summary>
        /// Only if <c>isEnded</c> is <c>true</c>, this field will tell if the data acquisition session was successfully
        /// completed. It will be <c>true</c> if successful and <c>false</c> otherwise. If the session is not <c>isEnded</c>,
        /// this field will be null.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool? SuccessIfEnded
        {
            get
            {
                if (this.IsEnded)
                    return this.Success;
                else
                    return null;
            }
        }
        /// <summary>
        /// Only if <c>isEnded</c> is <c>true</c>, this field will tell if the session failed. It will be <c>false</c> if
        /// successful and <c>true</c> otherwise. If the session is not ended, this field will be <c>false</c>.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool Failed => this.SuccessIfEnded == false;
        /// <summary>
        /// If <c>isEnded</c> is <c>true</c>, this field will tell if the data acquisition session was successfully
        /// completed. It will be <c>true</c> if successful and <c>false</c> otherwise. If the session is not ended,
        /// this field will be <c>false</c>.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The identification document presented by the subject and recognized by this session. This is only available
        /// after subjectInfo was called at least once.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
        /// <summary>
        /// The identification document presented by the subject and recognized by this session. This is only available
        /// after subjectInfo was called at least once.
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(8)]
        public string IdentificationDocumentProviderCode
        {
            get => IdentificationDocumentProvider?.GetCode();
            set => IdentificationDocumentProvider = value?.GetValue<TelreTo.Api.IdentificationDocumentProviders>();
        }


        /// <summary>
        /// Only if <c>isEnded</c> is <c>true</c> and <c>success</c> is false, this field will tell why the session failed. Null otherwise.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.BioSessionAbortReasons? AbortReason { get; set; }
        /// <summary>
        /// Only if <c>isEnded</c> is <c>true</c> and <c>success</c> is false, this field will tell why the session failed. Null otherwise.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(8)]
        public string AbortReasonCode
        {
            // Returns an empty string instead of null so the Required column accepts sessions that
            // were not aborted.
            get
            {
                if (this.AbortReason != null)
                    return this.AbortReason.Value.GetCode();
                else
                    return string.Empty;
            }
            // Empty or whitespace codes round-trip to a null AbortReason; any other text is
            // trimmed and must name a BioSessionAbortReasons value.
            set
            {
                if (false == string.IsNullOrWhiteSpace(value))
                    this.AbortReason = value.Trim().GetValue<TelreTo.Api.BioSessionAbortReasons>();
                else
                    this.AbortReason = null;
            }
        }

        /// <summary>
        /// The preferred platform for performing the liveness and/or identification operations on the subject's browser/phone interface.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.BioSessionPlatformPreferences? PlatformPreference { get; set; }
        /// <summary>
        /// The preferred platform for performing the liveness and/or identification operations on the subject's browser/phone interface.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(3)]
        public string PlatformPreferenceCode
        {
            get
            {
                if (this.PlatformPreference != null)
                    return PlatformPreference.Value.GetCode();
                else
                    return string.Empty;
            }
            // Empty or whitespace input means no preference, and other text is trimmed before the
            // lookup; codes longer than 3 characters exceed the column limit.
            set
            {
                if (false == string.IsNullOrWhiteSpace(value))
                    this.PlatformPreference = value.Trim().GetValue<TelreTo.Api.BioSessionPlatformPreferences>();
                else
                    this.PlatformPreference = null;
            }
        }


        /// <summary>
        /// Loaded only when included; FaceTecSessionsLoaded records whether this list was actually
        /// fetched, since an unloaded list and an empty one both appear as null or empty.
        /// </summary>
        public List<FaceTecSession> FaceTecSessions { get; set; }
        /// <summary>
        /// Not persisted; set by the code that loads FaceTecSessions.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool FaceTecSessionsLoaded { get; set; }

        public List<FortFaceSession> FortFaceSessions { get; set; }

        public List<BioSessionConnection> Connections { get; set; }
        public List<BioSessionDataBlob> DataBlobs { get; set; }
        public List<DatavalidSession> DatavalidSessions { get; set; }
        public List<FaceTecAbisMatch> FaceTecAbisMatches { get; set; }


        /// <summary>
        /// True iff this session has been automatically created because the subject was pre-scanned when calling the
        /// faceTecSubjectInitialize method.
        /// </summary>
        public bool ImplicitFromFaceTecSession => this.InteractionMethod == TelreTo.Api.BioSessionInteractionMethods.FaceTecProxy;

        /// <summary>
        /// This value indicates the format and contents of the result data blob.
        /// </summary>
        public int ResultBlobVersion { get; set; }

        /// <summary>
        /// True iff the session has a result data blob.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool HasResultBlob => ResultBlobVersion > 0;



        /// <summary>
        /// A type test with no side effects: returns false and leaves result as default (null) when
        /// this session is a different subclass.
        /// </summary>
        public bool TryCast<T>(out T result)
            where T : BioSession
        {
            if (this is T t)
            {
                result = t;
                return true;
            }
            else
            {
                result = default;
                return false;
            }
        }

        /// <summary>
        /// Like TryCast, but throws an InvalidOperationException naming the expected and actual
        /// types, so callers that require a specific session kind fail loudly.
        /// </summary>
        public T Cast<T>()
            where T : BioSession
        {
            if (!TryCast<T>(out var result))
            {
                throw new InvalidOperationException($"BioSession {this.Id} is not of expected type (expected: {typeof(T).Name}, actual: {this.GetType().Name})");
            }
            return result;
        }


        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Site.ClientAppApi.Settings.BioSessionGeolocationSettings GeolocationSettings { get; set; }
        /// <summary>
        /// Stored as JSON text. A null settings object is stored as NULL, and both a null and an
        /// empty string read back as null. No MaxLength is set here.
        /// </summary>
        public string GeolocationSettingsJson
        {
            // Serialized on every read, so changes to the settings object are reflected the next
            // time the column value is taken.
            get => GeolocationSettings == null ? null : Newtonsoft.Json.JsonConvert.SerializeObject(GeolocationSettings);
            set => GeolocationSettings = string.IsNullOrEmpty(value) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<TelreTo.Site.ClientAppApi.Settings.BioSessionGeolocationSettings>(value);
        }
    }
}
namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// A Bio Session Connection.
    /// </summary>
    public class BioSessionConnection
    {

        /// <summary>
        /// Ids are assigned by the application, not by the database.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key, System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }


        public Guid SessionId { get; set; }
        public BioSession Session { get; set; }


        /// <summary>
        /// True if the most recent connection of this type, has been initialized (Session Ended or TimedOut).
        /// </summary>
        public bool Initialized { get; set; }


        /// <summary>
        /// The enum is not mapped; TypeCode is the stored form.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.BioSessionConnectionTypes Type { get; set; }
        /// <summary>
        /// Required and non-nullable: every connection must have a type, and an unknown code fails
        /// in GetValue while loading.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(3)]
        public string TypeCode { get => this.Type.GetCode(); set => this.Type = value.GetValue<TelreTo.Api.BioSessionConnectionTypes>(); }

        /// <summary>
        /// Null when the client platform is unknown; the column stores an empty string in that
        /// case.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Api.BioSessionPlatforms? Platform { get; set; }
        [System.ComponentModel.DataAnnotations.MaxLength(4)]
        public string PlatformCode
        {
            get
            {
                if (this.Platform != null)
                    return Platform.Value.GetCode();
                else
                    return string.Empty;
            }
            // Clears Platform on empty or whitespace input; this matches the getter, which writes
            // an empty string when no platform is known.
            set
            {
                if (false == string.IsNullOrWhiteSpace(value))
                    this.Platform = value.Trim().GetValue<TelreTo.Api.BioSessionPlatforms>();
                else
                    this.Platform = null;
            }
        }

        /// <summary>
        /// The date/time of the last heartbeat, from the client to the server.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? LastHeartbeat { get; set; }
        /// <summary>
        /// The date/time of the last heartbeat, from the client to the server.
        /// </summary>
        public DateTime LastHeartbeatUtc
        {
            // Same convention as the session dates: a null heartbeat is stored as
            // default(DateTime) and read back as null.
            get => LastHeartbeat?.UtcDateTime ?? default;
            // Any stored value other than default is treated as UTC with a zero offset.
            set => LastHeartbeat = value == default ? null : new DateTimeOffset(value, TimeSpan.Zero);
        }

        /// <summary>
        /// The IP Address of the client.
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(50)]
        [System.ComponentModel.DataAnnotations.Schema.Column("IpAddress")]
        public string IPAddress { get; set; }

        /// <summary>
        /// The time elapsed since the last heartbeat.
        /// <para>
        /// - When the LastHeartbeat is null, this will be also null (nothing to inform about).
        /// </para>
        /// </summary>
        public TimeSpan? GetPingAge(Abstractions.ITimeProvider timeProvider)
            => this.LastHeartbeat == null ? null : timeProvider.Now - this.LastHeartbeat.Value;

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public TelreTo.Site.Classes.Storage.GeolocationCaptureData GeolocationCapture { get; set; }
        /// <summary>
        /// Serialized JSON must fit in 200 characters; a larger capture object exceeds the column
        /// limit when saved.
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(200)]
        public string GeolocationCaptureJson
        {
            // A null capture is stored as NULL, and an empty or null string reads back as null.
            get => GeolocationCapture == null ? null : Newtonsoft.Json.JsonConvert.SerializeObject(GeolocationCapture);
            set => GeolocationCapture = string.IsNullOrEmpty(value) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<TelreTo.Site.Classes.Storage.GeolocationCaptureData>(value);
        }
    }
}
