/*
 * Holds a protected value with its secret type. The type enum is not mapped and is stored as a
 * code string of up to 20 characters through EnumEncoding.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Psc.Api;
using Melsano.Spa.Engine;

namespace Melsano.Psc.Site.Entities
{
	public class Secret
	{
		[NotMapped]
		public SecretTypes Type { get; set; }

		[Required]
		[MaxLength(20)]
		public string TypeCode
		{
			get => EnumEncoding.GetCode(Type);
			set => Type = EnumEncoding.GetValue<SecretTypes>(value);
		}

		[Required]
		public string ProtectedValue { get; set; }
	}
}
