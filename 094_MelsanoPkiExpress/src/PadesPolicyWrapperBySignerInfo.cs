/*
 * Wraps another signer-info policy mapper. GetPolicy takes that mapper's policy and, if
 * PolicyEditor is set, hands the same object to it, so the editor's in-place changes are what
 * callers receive.
 */
using Melsano.Pki.Pades;
using System;

namespace Melsano.PkiExpress {
    internal class PadesPolicyWrapperBySignerInfo : IPadesPolicyMapperBySignerInfo {
        public PadesPolicyWrapperBySignerInfo(IPadesPolicyMapperBySignerInfo policyMapper) {
            this.policyMapper = policyMapper;
        }

        Action<PadesPolicySpec> _policyEditor;
        public Action<PadesPolicySpec> PolicyEditor { get => _policyEditor; set => _policyEditor = value; }

        IPadesPolicyMapperBySignerInfo policyMapper;

        public PadesPolicySpec GetPolicy(PadesSignerInfo signerInfo) {
            PadesPolicySpec policy = policyMapper.GetPolicy(signerInfo);
            if (PolicyEditor != null) {
                PolicyEditor(policy);
            }
            return policy;
        }
    }
}
