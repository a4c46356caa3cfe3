/*
 * Holds process-wide caches for transaction limits and counts, plus a set of blocked users. They
 * are static properties that must be assigned before the methods here run. GetCacheKey builds the
 * string keys used for lookups. GetLimitForUser tries the per-user limit first and falls back to
 * the system limit for the transaction type. UpdateUserTransactionCount increments a count that is
 * already cached.
 */
using Melsano.TelreTo.Api;
using System;
using System.Collections.Generic;
using System.Text;

namespace Melsano.TelreTo.Site.Classes.Cache
{
    public static class AppCache
    {
        /// <summary>
        /// Cache para guardar os usuários bloqueados
        /// </summary>
        public static HashSet<string> BlockedUsers { get; set; }

        /// <summary>
        /// Cache para guardar a contagem de transações
        /// </summary>
        public static ICacheProvider<string, TransactionLimitCount> UserCount { get; set; }

        /// <summary>
        /// Cache para guardar os limites por usuário
        /// </summary>
        public static ICacheProvider<string, TransactionLimitSetting> UserLimits { get; set; }

        /// <summary>
        /// Cache para guardar os limites por sistema
        /// </summary>
        public static ICacheProvider<string, TransactionLimitSetting> SystemLimits { get; set; }

        /// <summary>
        /// The key passed in is looked up as a per-user key. The fallback rebuilds a key with no
        /// user id, so for a non-plan type with code "X" it looks up "X" in SystemLimits. Returns
        /// null when neither cache has an entry.
        /// </summary>
        public static TransactionLimitSetting GetLimitForUser(string key, TransactionTypes transactionType)
        {
            var transactionLimit = UserLimits.Get(key);

            // se não capturar o por usuario carrega o do sistema
            if (transactionLimit == null)
            {
                key = GetCacheKey(string.Empty, transactionType);
                transactionLimit = SystemLimits.Get(key);
            }
            return transactionLimit;
        }

        /// <summary>
        /// The key is "userId_code", or just "code" when userId is null or empty, and "_planId" is
        /// appended only for Plan. For example, user "u1" with Plan and plan id p gives
        /// "u1_code_p". A null planId with Plan leaves a trailing "_".
        /// </summary>
        public static string GetCacheKey(string userId, TransactionTypes transactionType, Guid? planId = null)
        {
            StringBuilder key = new StringBuilder();
            if (!string.IsNullOrEmpty(userId))
            {
                key.AppendFormat("{0}_{1}", userId, EnumEncoding.GetCode(transactionType));
            }
            else
            {
                key.AppendFormat("{0}", EnumEncoding.GetCode(transactionType));
            }
            // transação do plano, adiciona o id do plano na chave
            if (transactionType == TransactionTypes.Plan)
            {
                key.AppendFormat("_{0}", planId.ToString());
            }
            return key.ToString();
        }

        /// <summary>
        /// Only an entry that already exists is incremented. When the key is missing, nothing is
        /// added. The updated object is stored back under its own Key property, not under the
        /// computed key.
        /// </summary>
        public static void UpdateUserTransactionCount(string userId, TransactionTypes transactionType, Guid? planId = null)
        {
            // gera a chave de transação do usuario
            var key = GetCacheKey(userId, transactionType, planId);
            var transactionCount = UserCount.Get(key);

            if (transactionCount != null)
            {
                transactionCount.Count = transactionCount.Count + 1;
                UserCount.Add(transactionCount.Key, transactionCount);
            }
        }
    }

    public class TransactionLimitSetting
    {
        public string Key { get; set; }
        public int? Limit { get; set; }
        public int? Warning { get; set; }
        public int? Tolerance { get; set; }

        /// <summary>
        /// The settings hold percentages, and each ratio divides by 100, so a Limit of 80 gives
        /// 0.8. A null setting gives a null ratio.
        /// </summary>
        public double? LimitRatio
        {
            get
            {
                return this.Limit == null ? null : (double?)(this.Limit / 100d);
            }
        }

        public double? WarningRatio
        {
            get
            {
                return this.Warning == null ? null : (double?)(this.Warning / 100d);
            }
        }

        public double? ToleranceRatio
        {
            get
            {
                return this.Tolerance == null ? null : (double?)(this.Tolerance / 100d);
            }
        }
    }

    public class TransactionLimitCount
    {
        public string Key { get; set; }
        public int Count { get; set; }
        public string UserId { get; set; }
        public string TypeCode { get; set; }

    }
}
