/*
 * Defines the database entity for a signature policy, whose unique key pairs a one-character type
 * code with a name, along with a reflection-built set of GUIDs that marks standard policies as
 * read-only. A policy may point at an underlying policy. Its effective id, timestamp plan and
 * security context fall back to that underlying policy when its own value is null. Create builds a
 * new policy in the context's SignaturePolicies set, links it to the default standard policy for
 * its type, and leaves saving to the caller.
 */
using Melsano.CommonEntityFramework;
using Melsano.TelreTo.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using System.Web;

namespace Melsano.TelreTo.Site.Classes {
    /// <summary>
    ///  Represents a signature policy
    /// </summary>
    public class SignaturePolicy { // standard/custom policies

        internal const string ClassId = "EROoKMQcIjWHL1C0GYYuWQKnNhTJydAlRt9/PYEBsSVMKqtDlELwzDnQ0Eks2f/s/9Mw4gJLhMQW2bY1/rJaogmfr1JMzBsqXN+wTe7DYIqg7d0zztYjWGgk+kvNB8eKyy+7XxamMnaXvXLidBdx+iLMbfbpaFlFPvn+bwJ8WX6cH6g2oUvqvijBcC2F0vZH2GcQDZS2glZsDYgUO7qi6SVaOSzyqKnvr9ebN/Q7IiHAA85vx5auFMTjE4OYgxPd4fkqG0qNdsDFKHu2ozFBt3K4yCo99jRTiGeutCG0+iJgiv4zALfKIZYfxiHAgJ+h7ZCbYwudHtJvNH0j/KYoYLTZ0/qqu6zCLlmW5yXzQlZFuCs4bj2C5wG1Hrf6731OoQuifR9PWl+U/IiPeJxhmzxXz/tdugVxXpbOqYK+oub/gnvtFGihP7SHe4nUeSjlYV+qT2Y58bs6vV1EiDbjVQ4Oo6y38YWYW1QPVewbqst1rwnMmtcJl3W3I1AjMM4d6PZquXp7H/luzRogEzvbs5XVc9NCh5bEapiuorWQfUGrOMhvnT4x+8qoU7P/e0XuouRQxlE6+JfXDmcxb977/yS17bR/9fro4Paw8ZXD1M0Srexte0o1iiexUOM/pZM3czc4N9D+C5Vtv5RMZp19E7WTWo1GcFcTrsqAdd3biyyQnghaOe1ACONHQ2BUSS5vUVqp+lhXWZgEMX/khrR6TBaAVkLCmnOtwksYsvfZWgsVPcG25GEeCbLmeSPy6fA5tcTs3Mm+gq3JfLeG0z6Kpv33iRylIKn0tvU5p8zsZts88BQoapqLYjvzs4CCyd/RLqVfpJmln8irRZoO4um/i4Zktqjkz/cpfWIOH7/cTBDdAWM8XDfYMpwXAGb5rACV598ahR0CMnPJNzDeD0S610ZspI05j2R+YjAKwWAF5TLZLWsX7fX4uIqbChSVTF06x7VOf/XKnZef/+FEKYN5VCasp9stTVE23ZF4PkQ4aqHrTaIjsFVMwUTWMystCFG5LxrGQDraDy0fD8btjD63nPsEMl+jYTjvnasse/HS6jZpHWy3V1qcElpCXrtBQfqpEcZjxWCcNZQ6xvMXy/qrfjNzx3w6pHlZngLdEVzskBXC4CQXlHNKwkR1+PtMeHsmeXNpCKrUmvWSipkFbpY9r1q5+/Jtumr5kRQPdAWVrbG6y8RyzVhKKWaIyW+LSGtj8uMgVn5qP0bggL0r1Hddy/HgrVtAK4/kUfl/ddaYv6t7gyCcg3NJAyy6FJbe05UBaoM0FfE4ALf7VM0GWZgDHCmd6Lnx12M9DPZboiLPEuos+lxoP7ENFe83zQcgtmG6qEoVJBXXMkW+wLIjDGY2Ek0ismP42ZsqK8edKRSkI3shHlZ+i8KFwzcp/jJAFxGdvDF4TrL/JlyAmcivzXtrhKdE7ZIgzmnBNBZcsZY5kZ2SM7KglKzcIaxucjvdi89jDIedjHmwqQDulR78iuWUTRsRpOZ6SUueCrtxaXWVGQhOcOWpuEQLup+RlEaZpv6ca1KWnGlMof3igiEJu1B3OKzCeQA=";

        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// Together with Name this forms the unique index IX_Name, with TypeCode as column 0 and
        /// Name as column 1, so two policies may share a name only if their type codes differ.
        /// </summary>
        [Required]

        [Column("Type")]
        [FixedLength(1)]
        [Index("IX_Name", 0, IsUnique = true)]
        public string TypeCode { get; set; }

        [Required]
        [MaxLength(100)]
        [Index("IX_Name", 1, IsUnique = true)]
        public string Name { get; set; }

        public Guid? TimestampPlanId { get; set; }
        public virtual TimestampPlan TimestampPlan { get; set; }

        public Guid? SecurityContextId { get; set; }
        public virtual SecurityContext SecurityContext { get; set; }

        public Guid? UnderlyingPolicyId { get; set; }
        public virtual SignaturePolicy UnderlyingPolicy { get; set; }

        /// <summary>
        /// Not stored; it converts to and from TypeCode through EnumEncoding, so setting Type is
        /// how the stored one-character code changes.
        /// </summary>
        [NotMapped]
        public SignaturePolicyTypes Type {
            get { return EnumEncoding.GetValue<SignaturePolicyTypes>(TypeCode); }
            set { TypeCode = EnumEncoding.GetCode(value); }
        }

        static StaticGuidSet StandardIds;

        /// <summary>
        /// Runs once before the class is first used, so StandardIds is filled from all six standard
        /// policy types before IsReadOnly reads it.
        /// </summary>
        static SignaturePolicy() {
            StandardIds = new StaticGuidSet();
            StandardIds.AddGuidsFromType(typeof(StandardCadesSignaturePolicies));
            StandardIds.AddGuidsFromType(typeof(StandardCadesSignaturePolicies.PkiBrazil));
            StandardIds.AddGuidsFromType(typeof(StandardPadesSignaturePolicies));
            StandardIds.AddGuidsFromType(typeof(StandardPadesSignaturePolicies.PkiBrazil));
            StandardIds.AddGuidsFromType(typeof(StandardXmlSignaturePolicies));
            StandardIds.AddGuidsFromType(typeof(StandardXmlSignaturePolicies.PkiBrazil));
        }

        /// <summary>
        /// True only when Id is one of the standard GUIDs gathered in the static constructor;
        /// policies made by Create get a fresh Guid.NewGuid id and are therefore not read-only.
        /// </summary>
        [NotMapped]
        public bool IsReadOnly {
            get {
                return StandardIds.Contains(Id);
            }   
        }

        /// <summary>
        /// Example: a policy created with PerDocumentSignaturePolicies has UnderlyingPolicyId set
        /// to StandardPadesSignaturePolicies.Basic, so EffectiveId returns that standard id; a
        /// policy with no underlying id returns its own Id.
        /// </summary>
        [NotMapped]
        public Guid EffectiveId { get { return UnderlyingPolicyId ?? Id; } }

        /// <summary>
        /// The policy's own plan wins; otherwise the underlying policy's plan is used, and the
        /// result is null when neither is set. EffectiveSecurityContext follows the same rule.
        /// </summary>
        [NotMapped]
        public TimestampPlan EffectiveTimestampPlan {
            get {
                return TimestampPlan ?? UnderlyingPolicy?.TimestampPlan;
            }
        }

        [NotMapped]
        public SecurityContext EffectiveSecurityContext {
            get {
                return SecurityContext ?? UnderlyingPolicy?.SecurityContext;
            }
        }

        /// <summary>
        /// Adds the new entity to the set and returns the entity that Add gives back; nothing is
        /// saved until the caller saves the context.
        /// </summary>
        public static SignaturePolicy Create(ApplicationDbContext dbContext, string name, SignaturePolicyTypes type) {
            var item = dbContext.SignaturePolicies.Create();
            item.Id = Guid.NewGuid();
            item.Name = name;
            item.Type = type;
            item.UnderlyingPolicyId = GetDefaultPolicyId(type);
            return dbContext.SignaturePolicies.Add(item);
        }

        /// <summary>
        /// Maps each known type to its basic standard policy; any other type yields Guid.Empty,
        /// which Create stores as the underlying id instead of null, so EffectiveId then returns
        /// Guid.Empty.
        /// </summary>
        public static Guid GetDefaultPolicyId(SignaturePolicyTypes type) {
            switch (type) {
                case SignaturePolicyTypes.PerDocumentSignaturePolicies:
                    return StandardPadesSignaturePolicies.Basic;
                case SignaturePolicyTypes.PerSignatureSignaturePolicies:
                    return StandardCadesSignaturePolicies.CadesBes;
                case SignaturePolicyTypes.XmlSignaturePolicies:
                    return StandardXmlSignaturePolicies.XadesBes;
                default:
                    return Guid.Empty;
            }
        }

    }

    /// <summary>
    /// Holds GUIDs collected by reflection from type fields and answers membership tests against
    /// them.
    /// </summary>
    public sealed class StaticGuidSet {

        private HashSet<Guid> Guids = new HashSet<Guid>();

        public void AddGuidsFromType(Type type) {
            // Only public fields of type Guid are taken, and each value is read with a null
            // target, as for a static field; duplicate values collapse in the HashSet.
            foreach (var field in type.GetFields().Where(f=>f.FieldType == typeof(Guid))) {
                var guid = (Guid)field.GetValue(null);
                this.Guids.Add(guid);
            }
        }

        public bool Contains(Guid guid) {
            return this.Guids.Contains(guid);
        }

    }

}
