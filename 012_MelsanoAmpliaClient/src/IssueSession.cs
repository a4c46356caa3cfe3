/*
 * Holds the state of a certificate issue procedure between calls, along with the order it
 * concerns. Unlike the base class, this session is serialized through SerializableIssueSession.
 * That object exposes the internal OrderModel and ExpiresOn as plain public properties, so both
 * reach the JSON. On restore, the Order is rebuilt from the stored OrderModel instead of being
 * read from JSON, and the state is sent under its own header name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.IssueProcedure;
using Melsano.Amplia.Api.Orders;
using Newtonsoft.Json;

namespace Melsano.Amplia.Client
{
    /// <summary>
    /// Represents a serializable issue session.
    /// </summary>
    public class IssueSession : ApiSession
    {
        /// <summary>
        /// Overrides the header name used for the base session, so issue-session state travels in a
        /// separate header.
        /// </summary>
        internal override string StateHeaderName => "X-Issue-Session-State";

        /// <summary>
        /// The raw model is kept so that Serialize can store it and GetSession can rebuild Order
        /// from it.
        /// </summary>
        internal OrderModel2 OrderModel { get; set; }

        public Order Order { get; internal set; }

        public int KeySize { get; internal set; }

        /// <summary>
        /// Where the issued certificate can be saved.
        /// </summary>
        public List<KeyMedia> KeyMediaConstraints { get; internal set; }
        public bool IsLocked { get; set; }
        public bool IsConfirmed { get; internal set; }
        public bool IsCompleted { get; internal set; }
        public int ConfirmAttemptsRemaining { get; internal set; }
        public bool AgreementSignatureRequired { get; set; }
        public IssueProcedureConfirmationModes? ConfirmationMode { get; set; }

        /// <summary>
        /// The internal constructor means outside code gets sessions only from this library or
        /// through Deserialize.
        /// </summary>
        internal IssueSession()
        {
        }

        /// <summary>
        /// The session is copied into the transfer object, which is written as JSON, encoded as
        /// UTF-8 and returned as Base64; Deserialize reverses these steps.
        /// </summary>
        public override string Serialize()
        {
            var model = new SerializableIssueSession(this);

            var serialized = JsonConvert.SerializeObject(model);

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(serialized));
        }

        /// <summary>
        /// Hides the base generic Deserialize. Any failure, whether bad Base64, bad JSON or an
        /// error while rebuilding the Order, comes back as FormatException with the cause as its
        /// inner exception.
        /// </summary>
        new public static IssueSession Deserialize(string serialized)
        {
            try
            {
                var serializedJson = Encoding.UTF8.GetString(Convert.FromBase64String(serialized));
                return JsonConvert.DeserializeObject<SerializableIssueSession>(serializedJson).GetSession();
            }
            catch (Exception ex)
            {
                throw new FormatException("Invalid serialized issue session", ex);
            }
        }
    }

    /// <summary>
    /// Flat transfer shape in which every field has a public getter and setter, so Newtonsoft.Json
    /// can write and read all of them.
    /// </summary>
    internal class SerializableIssueSession
    {
        public string State { get; set; }
        public OrderModel2 OrderModel { get; set; }

        public int KeySize { get; set; }

        /// <summary>
        /// Where the issued certificate can be saved.
        /// </summary>
        public List<KeyMedia> KeyMediaConstraints { get; set; }
        public bool IsLocked { get; set; }
        public bool IsConfirmed { get; set; }
        public bool IsCompleted { get; set; }
        public int ConfirmAttemptsRemaining { get; set; }
        /// <summary>
        /// Stored as a DateTimeOffset here, while the base session writes expiry as UTC ticks.
        /// </summary>
        public DateTimeOffset? ExpiresOn { get; set; }
        public bool AgreementSignatureRequired { get; set; }
        public IssueProcedureConfirmationModes? ConfirmationMode { get; set; }

        public SerializableIssueSession()
        {
        }

        public SerializableIssueSession(IssueSession session)
        {
            State = session.State;
            OrderModel = session.OrderModel;
            KeySize = session.KeySize;
            KeyMediaConstraints = session.KeyMediaConstraints;
            IsLocked = session.IsLocked;
            IsConfirmed = session.IsConfirmed;
            IsCompleted = session.IsCompleted;
            ConfirmAttemptsRemaining = session.ConfirmAttemptsRemaining;
            ExpiresOn = session.ExpiresOn;
            AgreementSignatureRequired = session.AgreementSignatureRequired;
            ConfirmationMode = session.ConfirmationMode;
        }

        /// <summary>
        /// Order is not stored. It is rebuilt from OrderModel through the Order(OrderModel2)
        /// constructor, which decodes the order parameters again.
        /// </summary>
        public IssueSession GetSession()
        {
            var session = new IssueSession
            {
                State = State,
                OrderModel = OrderModel,
                Order = new Order(OrderModel),
                KeySize = KeySize,
                KeyMediaConstraints = KeyMediaConstraints,
                IsLocked = IsLocked,
                IsConfirmed = IsConfirmed,
                IsCompleted = IsCompleted,
                ConfirmAttemptsRemaining = ConfirmAttemptsRemaining,
                ExpiresOn = ExpiresOn,
                AgreementSignatureRequired = AgreementSignatureRequired,
                ConfirmationMode = ConfirmationMode,
            };

            return session;
        }
    }
}
