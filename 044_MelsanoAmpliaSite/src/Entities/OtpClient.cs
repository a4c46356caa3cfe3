using System;
using System.Collections.Generic;
using Melsano.Spa.Engine;
using System.Security.Cryptography;
using Melsano.Amplia.Api;
using System.ComponentModel.DataAnnotations;
using Melsano.Amplia.Site.KeyStores;

namespace Melsano.Amplia.Site.Entities
{
    /// <summary>
    /// One-time-code client registered on a key store partition, with its own lock and a record of
    /// codes already used.
    /// </summary>
    public class OtpClient
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        [MaxLength(50)]
        public string Name { get; set; }

        public Guid PartitionId { get; set; }
        public KeyStorePartition Partition { get; set; }

        /// <summary>Data de criação da alternativa.</summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset DateCreated { get; set; }

        public DateTime DateCreatedUtc
        {
            get => DateCreated.UtcDateTime;
            set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero);
        }

        /// <summary>Tamanho em segundos de um passo OTP</summary>
        public int StepSeconds { get; set; }

		/// <summary>número de dígitos a produzir para o OTP</summary>
		public int CodeSize { get; set; }

		/// <summary>algoritmo a ser utilizado</summary>
		[System.ComponentModel.DataAnnotations.Schema.NotMapped]
		public HashAlgorithmName DigestAlgorithm { get; set; }

		/// <summary>
		/// The hash algorithm is stored by name in at most 6 characters, so algorithm names longer
		/// than this cannot be saved.
		/// </summary>
		[Required]
		[MaxLength(6)]
		public string DigestAlgorithmName { get => DigestAlgorithm.Name; set => DigestAlgorithm = new HashAlgorithmName(value); }

        /// <summary>indica se o cliente foi removido</summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public DateTimeOffset? DateDeleted { get; set; }
        
		/// <summary>
		/// Null round-trips as null; a set value is read back as a UTC DateTimeOffset with offset
		/// zero.
		/// </summary>
		public DateTime? DateDeletedUtc
		{
			get => DateDeleted?.UtcDateTime;
			set => DateDeleted = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
		}

		/// <summary>tentativas e bloqueio de senha associadas à alternativa</summary>
		public AuthenticationLock Lock { get; set; }

        /// <summary>Armazena códigos OTPs já utilizados</summary>
        public List<UsedOtp> UsedOtps { get; set; }
    }
}
