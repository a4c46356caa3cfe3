/*
 * Holds access-token lifetime limits per identifier kind. Default (seven days) and Cnpj (thirty
 * days) always have values, while Cpf, CI, Pas, UserId and Ruc stay null unless set. Each TimeSpan
 * has a seconds twin that reads and writes the same value.
 */
using System;

namespace Melsano.Psc.Site.Configuration
{
    public class AccessTokenLifetimeLimits
    {
        public TimeSpan Default { get; set; } = TimeSpan.FromDays(7);
        public TimeSpan Cnpj { get; set; } = TimeSpan.FromDays(30);

        #region Extensions
        /// <summary>
        /// Example: setting DefaultSeconds to 604800 gives seven days, and the Cnpj default reads
        /// back as 2592000.
        /// </summary>
        public double DefaultSeconds
        {
            get { return Default.TotalSeconds; }
            set { Default = TimeSpan.FromSeconds(value); }
        }

        public TimeSpan? Cpf { get; set; }
        public double? CpfSeconds
        {
            get { return Cpf?.TotalSeconds; }
            // Assigning null clears the TimeSpan, as in the other nullable twins; a NaN value
            // makes TimeSpan.FromSeconds throw.
            set { Cpf = value == null ? null : TimeSpan.FromSeconds(value.Value); }
        }

        public double CnpjSeconds
        {
            get { return Cnpj.TotalSeconds; }
            set { Cnpj = TimeSpan.FromSeconds(value); }
        }

        public TimeSpan? CI { get; set; }
        public double? CISeconds
        {
            get { return CI.HasValue ? CI.Value.TotalSeconds : null; }
            set { CI = value == null ? null : TimeSpan.FromSeconds(value.Value); }
        }

        public TimeSpan? Pas { get; set; }
        public double? PasSeconds
        {
            get { return Pas.HasValue ? Pas.Value.TotalSeconds : null; }
            set { Pas = value == null ? null : TimeSpan.FromSeconds(value.Value); }
        }

        public TimeSpan? UserId { get; set; }
        public double? UserIdSeconds
        {
            get { return UserId.HasValue ? UserId.Value.TotalSeconds : null; }
            set { UserId = value == null ? null : TimeSpan.FromSeconds(value.Value); }
        }

        public TimeSpan? Ruc { get; set; }
        public double? RucSeconds
        {
            get { return Ruc.HasValue ? Ruc.Value.TotalSeconds : null; }
            set { Ruc = value == null ? null : TimeSpan.FromSeconds(value.Value); }
        }
        #endregion
    }
}
