/*
 * Turns a ticket into a fixed 26-byte layout and parses it back: one version byte, eight
 * big-endian bytes of UTC ticks, sixteen Guid bytes, then one type byte. The one stored id is
 * exposed as SessionId or ProcessorId depending on Type.
 */
using System;
using System.Linq;

namespace Melsano.TelreTo.Site.Classes.Bio {

	public class BioSessionProcessorTicket {

		private Guid _id;

		public BioSessionProcessorTicket(Guid id) {
			_id = id;
		}

		// changing this requires a migration process as the tickets are stored in the database
		public static byte Version => 1;

		/// <summary>
		/// For a Type outside the two enum members, such as the default 0, both SessionId and
		/// ProcessorId are null.
		/// </summary>
		public Guid? SessionId => Type == BioSessionProcessorTicketTypes.WidgetProcessorTicket ? _id : null;
		public Guid? ProcessorId => Type == BioSessionProcessorTicketTypes.AuxiliaryProcessorTicket ? _id : null;
		public BioSessionProcessorTicketTypes Type { get; set; }

		public DateTimeOffset ExpiresOn { get; set; }

		public byte[] ToByteArray() {

			var raw = new byte[] {
				// version
				Version,
			}.Concat(
				// expiresOn
				BitConverterUtil.ToBytesBigEndian(ExpiresOn.UtcTicks)
			).Concat(
				// id
				_id.ToByteArray()
			).Concat(
				new byte[] {
					// type
					(byte)Type,
				}
			).ToArray();

			return raw;
		}

		public static BioSessionProcessorTicket FromByteArray(byte[] raw) {

			if (raw == null || raw.Length == 0) {
				throw new Exception("Invalid empty ticket");
			}

			var version = raw[0];
			if (version != Version) {
				throw new Exception($"Invalid ticket version. Expected: {Version}, Given: {version}");
			}

			var remaining = raw.Skip(1);

			// The offset is always zero, so a ticket created with a +02:00 ExpiresOn comes back as
			// the same instant in UTC.
			var expiresOn = new DateTimeOffset(ticks: BitConverterUtil.BytesBigEndianToLong(remaining.Take(8).ToArray()), offset: TimeSpan.Zero);
			remaining = remaining.Skip(8);

			var id = new Guid(remaining.Take(16).ToArray());
			remaining = remaining.Skip(16);

			var type = (BioSessionProcessorTicketTypes)remaining.First();

			return new BioSessionProcessorTicket(id) {
				ExpiresOn = expiresOn,
				Type = type,
			};
		}

	}
}
