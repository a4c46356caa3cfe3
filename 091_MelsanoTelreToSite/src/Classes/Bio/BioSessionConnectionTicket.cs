/*
 * Converts a bio session connection ticket to a fixed 26-byte layout and back: a version byte, the
 * expiry as big-endian UTC ticks, the 16 Guid bytes, then a type byte. The single stored Guid is
 * exposed as the session id or, for auxiliary connection tickets, as the connection id.
 * FromByteArray reads fields in ToByteArray's order, so both must change together.
 */
namespace Melsano.TelreTo.Site.Classes.Bio;

/// <summary>
/// The ticket contains information on a bio session connection request (such as relevant ids),
/// expiration (for Expire After evaluation strategy), and has a cryptographic check for integrity.
/// </summary>
public class BioSessionConnectionTicket
{
	private Guid id;

	public BioSessionConnectionTicket(Guid id)
	{
		this.id = id;
	}

	public static byte Version => 1;

	/// <summary>
	/// For any Type, exactly one of SessionId and ConnectionId returns the Guid and the other
	/// returns null.
	/// </summary>
	public Guid? SessionId => this.Type == BioSessionConnectionTicketTypes.AuxiliaryConnectionTicket ? null : this.id;

	public Guid? ConnectionId => this.Type == BioSessionConnectionTicketTypes.AuxiliaryConnectionTicket ? this.id : null;

	public BioSessionConnectionTicketTypes Type { get; set; }

	public DateTimeOffset ExpiresOn { get; set; }

	public byte[] ToByteArray()
	{
		var versionByte = BioSessionConnectionTicket.Version;
		// Only UTC ticks are written, so the offset is dropped and the value comes back with
		// offset zero.
		var expiresOnBytes = AppBitConverter.ToBytesBigEndian(this.ExpiresOn.UtcTicks);
		var sessionIdBytes = this.id.ToByteArray();
		var offset = 0;
		var data = new byte[1 + expiresOnBytes.Length + sessionIdBytes.Length + 1];
		data[offset] = versionByte;
		offset++;
		expiresOnBytes.CopyTo(data, offset);
		offset += expiresOnBytes.Length;
		sessionIdBytes.CopyTo(data, offset);
		offset += sessionIdBytes.Length;
		data[offset] = (byte)this.Type;
		return data;
	}

	public static BioSessionConnectionTicket FromByteArray(byte[] raw)
	{
		if (raw == null || raw.Length == 0)
			throw new Exception("Invalid empty ticket");
		var version = raw[0];
		if (version != BioSessionConnectionTicket.Version)
			throw new Exception($"Invalid ticket version. Expected: {BioSessionConnectionTicket.Version}, Given: {version}");
		// A buffer shorter than 26 bytes ends in an exception from the Guid constructor or First,
		// and bytes after the type byte are ignored.
		var remainingBytes = raw.Skip(1);
		var expiresOn = new DateTimeOffset(
			AppBitConverter.BytesBigEndianToLong(remainingBytes.Take(8).ToArray()),
			TimeSpan.Zero
		);
		remainingBytes = remainingBytes.Skip(8);
		var id = new Guid(remainingBytes.Take(16).ToArray());
		remainingBytes = remainingBytes.Skip(16);
		var type = (BioSessionConnectionTicketTypes)remainingBytes.First();
		return new BioSessionConnectionTicket(id) {
			ExpiresOn = expiresOn,
			Type = type
		};
	}
}
