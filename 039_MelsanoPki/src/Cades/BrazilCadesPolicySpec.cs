/*
 * Forwards each static getter to the method with the same name and arguments on
 * CadesPolicySpec.PkiBrazil and returns that CadesPolicySpec unchanged, so both call paths yield
 * the same policy objects. The getters cover five policy families (AdrBasica, AdrTempo,
 * AdrValidacao, AdrCompleta, AdrArquivamento), each in several versions. Because the class derives
 * from CadesPolicySpec, it can also be instantiated and passed wherever a CadesPolicySpec is
 * expected. None of the static getters returns an instance of this subclass.
 */
using System;

namespace Melsano.Pki.Cades
{
    [Obsolete("Use methods in CadesPolicySpec.PkiBrazil instead")]
    public class BrazilCadesPolicySpec : CadesPolicySpec
    {        
        /// <summary>
        /// Adds no state of its own, so an instance behaves as a base CadesPolicySpec built by the
        /// parameterless base constructor.
        /// </summary>
        public BrazilCadesPolicySpec() : base()
        {
        }

        public static CadesPolicySpec GetAdrBasicaV10(bool includeSigningTime)
        {
            return CadesPolicySpec.PkiBrazil.GetAdrBasicaV10(includeSigningTime);
        }

        /// <summary>
        /// Obsolete without the error flag only raises a compiler warning at call sites, so these
        /// versions still build and return policies; the same holds for each V11 and V20 getter
        /// below.
        /// </summary>
        [Obsolete("This policy is currently revoked and should not be used in new signatures")]
        public static CadesPolicySpec GetAdrBasicaV11(bool includeSigningTime)
        {
            return CadesPolicySpec.PkiBrazil.GetAdrBasicaV11(includeSigningTime);
        }

        [Obsolete("This policy is currently revoked and should not be used in new signatures")]
        public static CadesPolicySpec GetAdrBasicaV20(bool includeSigningTime)
        {
            return CadesPolicySpec.PkiBrazil.GetAdrBasicaV20(includeSigningTime);
        }

        /// <summary>
        /// Takes no flag and leaves the signing-time choice to the parameterless PkiBrazil
        /// overload; the next method is the variant that takes the flag.
        /// </summary>
        public static CadesPolicySpec GetAdrBasicaV21()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrBasicaV21();
        }

        public static CadesPolicySpec GetAdrBasicaV21(bool includeSigningTime)
        {
            return CadesPolicySpec.PkiBrazil.GetAdrBasicaV21(includeSigningTime);
        }

        /// <summary>
        /// The default of true is compiled into each caller, so omitting the argument always
        /// requests signing time from PkiBrazil.
        /// </summary>
        public static CadesPolicySpec GetAdrBasicaV22(bool includeSigningTime = true)
        {
            return CadesPolicySpec.PkiBrazil.GetAdrBasicaV22(includeSigningTime);
        }

        /// <summary>
        /// Unlike the AdrBasica family, the getters for the other families take no signing-time
        /// flag and pass no arguments through.
        /// </summary>
        public static CadesPolicySpec GetAdrTempoV10()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrTempoV10();
        }

        [Obsolete("This policy is currently revoked and should not be used in new signatures")]
        public static CadesPolicySpec GetAdrTempoV11()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrTempoV11();
        }

        [Obsolete("This policy is currently revoked and should not be used in new signatures")]
        public static CadesPolicySpec GetAdrTempoV20()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrTempoV20();
        }

        public static CadesPolicySpec GetAdrTempoV21()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrTempoV21();
        }

        public static CadesPolicySpec GetAdrTempoV22()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrTempoV22();
        }

        public static CadesPolicySpec GetAdrValidacaoV10()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrValidacaoV10();
        }

        [Obsolete("This policy is currently revoked and should not be used in new signatures")]
        public static CadesPolicySpec GetAdrValidacaoV11()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrValidacaoV11();
        }

        [Obsolete("This policy is currently revoked and should not be used in new signatures")]
        public static CadesPolicySpec GetAdrValidacaoV20()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrValidacaoV20();
        }

        public static CadesPolicySpec GetAdrValidacaoV21()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrValidacaoV21();
        }

        public static CadesPolicySpec GetAdrValidacaoV22()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrValidacaoV22();
        }

        public static CadesPolicySpec GetAdrCompletaV10()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrCompletaV10();
        }

        [Obsolete("This policy is currently revoked and should not be used in new signatures")]
        public static CadesPolicySpec GetAdrCompletaV11()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrCompletaV11();
        }

        [Obsolete("This policy is currently revoked and should not be used in new signatures")]
        public static CadesPolicySpec GetAdrCompletaV20()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrCompletaV20();
        }

        public static CadesPolicySpec GetAdrCompletaV21()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrCompletaV21();
        }

        public static CadesPolicySpec GetAdrCompletaV22()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrCompletaV22();
        }

        /// <summary>
        /// The AdrArquivamento family starts at V20 here, with no V10 or V11 getter, and V20 is the
        /// only version of this family marked obsolete.
        /// </summary>
        [Obsolete("This policy is currently revoked and should not be used in new signatures")]
        public static CadesPolicySpec GetAdrArquivamentoV20()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV20();
        }

        public static CadesPolicySpec GetAdrArquivamentoV21()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV21();
        }

        public static CadesPolicySpec GetAdrArquivamentoV22()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV22();
        }

        /// <summary>
        /// V23 appears only for AdrArquivamento; every other family stops at V22.
        /// </summary>
        public static CadesPolicySpec GetAdrArquivamentoV23()
        {
            return CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV23();
        }
    }
}
