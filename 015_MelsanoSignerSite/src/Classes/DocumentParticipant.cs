using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes
{
    /// <summary>
    /// Uniforma FlowAction (Signer/Approver) y SignRuleUser/ApproverRuleUser
    /// en un único formato, para poder tratar de manera idéntica
    /// cualquiera de los 4 tipos.
    ///
    /// OperatorEmail se snapshotea aparte, junto con CanSignElectronically,
    /// y no forma parte de <see cref="Key"/>.
    /// </summary>
    /// <param name="FlowAction">El flow action (Signer / Approver / SignRule / ApproverRule) al que pertenece este participante.</param>
    /// <param name="RuleUserId">Id del SignRuleUser/ApproverRuleUser cuando el participante es un recipient de regla; null para Signer/Approver.</param>
    /// <param name="User">El usuario objetivo del participante.</param>
    /// <param name="OperatorEmail">Email del operador delegado.</param>
    /// <param name="Status">Estado actual del participante en el flow.</param>
    /// <param name="ConcludedByAnotherRuleUser">
    /// True si el participante aun no actuo pero el SignRule/ApproverRule ya finalizo por accion de
    /// OTRO participante. En ese caso el participante queda "concluido" sin haber firmado ni
    /// rechazado el mismo.
    /// </param>
    public record DocumentParticipant(FlowAction FlowAction, Guid? RuleUserId, User User, string OperatorEmail, ActionStatus Status, bool ConcludedByAnotherRuleUser = false)
    {
        /// <summary>
        /// Any subtype other than the first three maps to ApproverRule.
        /// </summary>
        public FlowActionType Type => FlowAction switch
        {
            Entities.Signer _ => FlowActionType.Signer,
            Approver _ => FlowActionType.Approver,
            SignRule _ => FlowActionType.SignRule,
            _ => FlowActionType.ApproverRule
        };

        public bool IsApproval => FlowAction is Approver or ApproverRule;

        /// <summary>
        /// A rule recipient concluded by another recipient carries the rule's Signed or Refused
        /// status, so it is never actionable here.
        /// </summary>
        public bool IsActionable => Status is ActionStatus.Pending or ActionStatus.NotSeen;

        /// <summary>
        /// <para>Si el usuario de este participante puede firmar de forma
        /// electronica (en lugar de requerirle certificado digital).</para>
        /// 
        /// <para>La bandera vive en el flow action, no en el recipient.
        /// <c>SignatureTypes.ElectronicSignature</c> fuerza electronico en
        /// todas las actividades de firma.</para>
        /// </summary>
        public bool CanSignElectronically(Document doc, bool digitalSignatureAllowed = true)
            => CanSignElectronically(doc, FlowAction, digitalSignatureAllowed);

        /// <summary>Misma logica que <see cref="CanSignElectronically(Document, bool)"/>, pero evaluada sobre cualquier
        /// flow action — util para actions que todavia no estan persistidos en el documento.</summary>
        public static bool CanSignElectronically(Document doc, FlowAction flowAction, bool digitalSignatureAllowed)
        {
            var allowsElectronic = AllowsElectronicSignatureOf(flowAction);
            // A null from AllowsElectronicSignatureOf means the action is not a signing one, so
            // approvers and approver rules always get false, even when the document forces
            // electronic signature. For a signing action, either the document type, the action's
            // own flag or a disabled digital signature is enough. For example,
            // AllowElectronicSignature=false with digitalSignatureAllowed=false gives true.
            return allowsElectronic is bool allows
                && (doc.SignatureType == SignatureTypes.ElectronicSignature || allows || !digitalSignatureAllowed);
        }

        /// <summary>
        /// <para>Si una actividad de firma requiere firma electronica:</para>
        /// <list type="bullet">
        /// <item><description>Si el documento forza electronica (<c>doc.SignatureType == ElectronicSignature</c>)
        ///  o la firma digital no esta habilitada, se requiere.</description></item>
        /// <item><description>Si la actividad tiene <c>AllowElectronicSignature=true</c> y
        ///  <c>electronicSignatureRequiredWhenAllowed</c> es <c>true</c>, se requiere.</description></item>
        /// <item><description>Para actividades que no son de firma, nunca se requiere.</description></item>
        /// </list>
        /// </summary>
        public static bool RequiresElectronicSignature(
            Document doc,
            FlowAction flowAction,
            bool digitalSignatureAllowed,
            bool electronicSignatureRequiredWhenAllowed)
        {
            var allowsElectronic = AllowsElectronicSignatureOf(flowAction);
            // Unlike CanSignElectronically, the action merely allowing electronic signature does
            // not make it required. That also takes electronicSignatureRequiredWhenAllowed.
            // Non-signing actions never require it.
            return allowsElectronic is bool allows
                && (doc.SignatureType == SignatureTypes.ElectronicSignature
                    || !digitalSignatureAllowed
                    || (allows && electronicSignatureRequiredWhenAllowed));
        }

        /// <summary>true si la actividad permite firma electronica, false si no; null si la actividad no es de firma.</summary>
        private static bool? AllowsElectronicSignatureOf(FlowAction flowAction) => flowAction switch
        {
            Entities.Signer signer => signer.AllowElectronicSignature,
            SignRule rule => rule.AllowElectronicSignature,
            _ => null
        };

        /// <summary>True si este participante corresponde a la actividad y, en el caso de una
        /// regla, al recipient (<paramref name="ruleUserId"/>) indicados.</summary>
        public bool Matches(Guid flowActionId, Guid? ruleUserId)
            => FlowAction.Id == flowActionId && RuleUserId == ruleUserId;

        /// <summary>True si <paramref name="operatorEmail"/> es quien opera este participante
        /// (sin importar mayusculas/minusculas). <c>false</c> si no hay operador configurado.</summary>
        public bool IsOperatedBy(string operatorEmail)
            => !string.IsNullOrWhiteSpace(OperatorEmail)
               && string.Equals(OperatorEmail, operatorEmail, System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Identificador estable del participante dentro del documento, sin
        /// depender de mutaciones en runtime o reordenamientos.
        /// </summary>
        public (Guid FlowActionId, Guid? RuleUserId) Key => (FlowAction.Id, RuleUserId);

        /// <summary>
        /// Snapshot del operador + electronic-allowed de cada participante del
        /// documento, indexado por la actividad y el recipient (<see cref="Key"/>).
        /// </summary>
        public static Dictionary<(Guid FlowActionId, Guid? RuleUserId), OperatorState> SnapshotOperatorStates(Document doc)
            => Of(doc).ToDictionary(
                p => p.Key,
                p => new OperatorState(p.OperatorEmail, p.CanSignElectronically(doc)));

        /// <summary>
        /// A null FlowActions yields an empty list. OrderBy is stable, so actions sharing a Step
        /// keep their collection order. SnapshotOperatorStates builds its dictionary from this
        /// list, so two participants with the same Key make ToDictionary throw.
        /// </summary>
        public static List<DocumentParticipant> Of(Document doc)
            => (doc.FlowActions ?? new List<FlowAction>())
                .OrderBy(fa => fa.Step)
                .SelectMany(participantsOf)
                .ToList();

        private static IEnumerable<DocumentParticipant> participantsOf(FlowAction flowAction)
        {
            // There is no default arm, so a FlowAction subtype not listed here contributes no
            // participants.
            switch (flowAction)
            {
                case Entities.Signer signer:
                    yield return new DocumentParticipant(
                        signer, RuleUserId: null, signer.User, signer.OperatorEmail, signer.Status
                    );
                    yield break;

                case Approver approver:
                    yield return new DocumentParticipant(
                        approver, RuleUserId: null, approver.User, approver.OperatorEmail, approver.Status
                    );
                    yield break;

                case SignRule signRule:
                    // A null or empty recipient list makes the rule contribute no participants at
                    // all.
                    foreach (var rec in signRule.SignRuleUsers ?? new List<SignRuleUser>())
                    {
                        // A recipient's own SignatureDate takes precedence over RefusalDate. With
                        // neither set, the recipient inherits the rule's status, so once another
                        // recipient closes the rule this reports Signed or Refused too, and only
                        // ConcludedByAnotherRuleUser tells the two cases apart.
                        var status = rec.SignatureDate.HasValue
                            ? ActionStatus.Signed
                            : rec.RefusalDate.HasValue
                                ? ActionStatus.Refused
                                : signRule.Status;

                        // Sin accion propia pero la regla ya se cerro por accion de otro participante.
                        var concludedByAnotherRecipient = rec.SignatureDate == null
                                                       && rec.RefusalDate == null
                                                       && isConcluded(signRule.Status);

                        yield return new DocumentParticipant(
                            signRule, rec.Id, rec.User, rec.OperatorEmail, status, concludedByAnotherRecipient);
                    }

                    yield break;

                case ApproverRule approverRule:
                    foreach (ApproverRuleUser rec in approverRule.ApproverRuleUsers
                                 ?? new List<ApproverRuleUser>())
                    {
                        // IsApproved is checked before IsRefused, so a recipient with both set
                        // reports Signed.
                        ActionStatus status = rec.IsApproved ? ActionStatus.Signed
                            : rec.IsRefused ? ActionStatus.Refused
                            : approverRule.Status;

                        bool concludedByAnotherRecipient = rec.IsApproved == false && rec.IsRefused == false && isConcluded(approverRule.Status);

                        yield return new DocumentParticipant(
                            approverRule, rec.Id, rec.User, rec.OperatorEmail, status, concludedByAnotherRecipient);
                    }

                    yield break;
            }
        }

        /// <summary>
        /// Only Signed and Refused count as concluded. Pending or NotSeen rules leave unacted
        /// recipients open.
        /// </summary>
        private static bool isConcluded(ActionStatus status) => status is ActionStatus.Refused or ActionStatus.Signed;
    }

    /// <summary>Estado del operador delegado y la capacidad de firma electronica del
    /// participante. Se comparan por separado de
    /// <see cref="DocumentParticipant.Key"/>.</summary>
    public record OperatorState(string OperatorEmail, bool CanSignElectronically);
}
