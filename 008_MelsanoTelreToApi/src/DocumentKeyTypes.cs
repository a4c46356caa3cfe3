using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Only Guid has a set number; the others count up from 1, so the order must stay.
    /// </summary>
    public enum DocumentKeyTypes
    {
        /// <summary>
        /// 32-character hexadecimal identifier (e.g. 4f027c7e-28c7-4f45-98a8-79d36de80cb0).
        /// </summary>
        [CodeAttribute("GUID")]
        Guid = 1,

        /// <summary>
        /// 12-character long, 32-symbol alphabet identifier (e.g. 4FPAVJBVMBTV).
        /// </summary>
        [CodeAttribute("AC12")]
        AlphaCode12,

        /// <summary>
        /// 12-character long, 32-symbol alphabet identifier split into two even-size groups (e.g. 4FPAV-JBVMB-TV).
        /// </summary>
        [CodeAttribute("AC12_2")]
        AlphaCode12In2Groups,

        /// <summary>
        /// 12-character long, 32-symbol alphabet identifier split into four even-size groups (e.g. 4FP-AV-JB-VM-BT-V).
        /// </summary>
        [CodeAttribute("AC12_4")]
        AlphaCode12In4Groups,

        /// <summary>
        /// 16-character long, 32-symbol alphabet identifier (e.g. 4FPAVJBVMBTVQE6L).
        /// </summary>
        [CodeAttribute("AC16")]
        AlphaCode16,

        /// <summary>
        /// 20-character long, 32-symbol alphabet identifier (e.g. 4FPAVJBVMBTVQE6LC6Y6).
        /// </summary>
        [CodeAttribute("AC20")]
        AlphaCode20,

        /// <summary>
        /// 20-character long, 32-symbol alphabet identifier split into four even-size groups (e.g. 4FPAV-JBVMB-TVQE6-LC6Y6-X3SDP-CZXL4).
        /// </summary>
        [CodeAttribute("AC20_4")]
        AlphaCode20In4Groups,

        /// <summary>
        /// 24-character long, 32-symbol alphabet identifier (e.g. 4FPAVJBVMBTVQE6LC6Y6X3SD), in the future, this will be our default key type.
        /// </summary>
        [CodeAttribute("AC24")]
        AlphaCode24,

        /// <summary>
        /// 25-character long, 32-symbol alphabet identifier (e.g. 4FPAVJBVMBTVQE6LC6Y6X3SDP, in the future, this will be the default key type.
        /// </summary>
        [CodeAttribute("AC25")]
        AlphaCode25,
        [CodeAttribute("UNENC")]
        Unencrypted
	}
}
