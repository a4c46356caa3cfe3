// Stand-in for the RT.Comb packages (not served here): COMB GUIDs, random GUIDs whose six timestamp bytes
// (milliseconds since the Unix epoch) are placed where the database sorts first, so new keys sort by time.
using System.Buffers.Binary;
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;

namespace RT.Comb
{
    public interface ICombProvider
    {
        Guid Create();
        Guid Create(DateTime timestamp);
        DateTime GetTimestamp(Guid comb);
    }

    /// <summary>
    /// Timestamp in the last six bytes, which SQL Server compares first.
    /// </summary>
    public class SqlCombProvider : ICombProvider
    {
        public Guid Create() => Create(DateTime.UtcNow);

        public Guid Create(DateTime timestamp)
        {
            var bytes = RandomNumberGenerator.GetBytes(16);
            Span<byte> ms = stackalloc byte[8];
            BinaryPrimitives.WriteInt64BigEndian(ms, new DateTimeOffset(timestamp.ToUniversalTime()).ToUnixTimeMilliseconds());
            ms.Slice(2).CopyTo(bytes.AsSpan(10));
            return new Guid(bytes);
        }

        public DateTime GetTimestamp(Guid comb)
        {
            Span<byte> ms = stackalloc byte[8];
            comb.ToByteArray().AsSpan(10, 6).CopyTo(ms.Slice(2));
            return DateTimeOffset.FromUnixTimeMilliseconds(BinaryPrimitives.ReadInt64BigEndian(ms)).UtcDateTime;
        }
    }

    /// <summary>
    /// Timestamp in the last six bytes as SQL Server's datetime keeps it: two bytes of days since 1900-01-01, then
    /// four bytes of 1/300-second ticks since midnight (so the timestamp is exact to 1/300 s).
    /// </summary>
    public class SqlDateTimeCombProvider : ICombProvider
    {
        private static readonly DateTime MinDate = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public Guid Create() => Create(DateTime.UtcNow);

        public Guid Create(DateTime timestamp)
        {
            var utc = timestamp.ToUniversalTime();
            var bytes = RandomNumberGenerator.GetBytes(16);
            var days = (ushort)(utc.Date - MinDate).TotalDays;
            var ticks = (uint)(utc.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond);
            BinaryPrimitives.WriteUInt16BigEndian(bytes.AsSpan(10), days);
            BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(12), ticks);
            return new Guid(bytes);
        }

        public DateTime GetTimestamp(Guid comb)
        {
            var bytes = comb.ToByteArray();
            var days = BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(10));
            var ticks = BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(12));
            return MinDate.AddDays(days).AddTicks(ticks * TimeSpan.TicksPerSecond / 300);
        }
    }

    /// <summary>
    /// Timestamp in the first six bytes (as written), which PostgreSQL compares first.
    /// </summary>
    public class PostgreSqlCombProvider : ICombProvider
    {
        public Guid Create() => Create(DateTime.UtcNow);

        public Guid Create(DateTime timestamp)
        {
            var bytes = RandomNumberGenerator.GetBytes(16);
            Span<byte> ms = stackalloc byte[8];
            BinaryPrimitives.WriteInt64BigEndian(ms, new DateTimeOffset(timestamp.ToUniversalTime()).ToUnixTimeMilliseconds());
            ms.Slice(2).CopyTo(bytes);
            return new Guid(bytes, bigEndian: true);
        }

        public DateTime GetTimestamp(Guid comb)
        {
            Span<byte> ms = stackalloc byte[8];
            Span<byte> bytes = stackalloc byte[16];
            comb.TryWriteBytes(bytes, bigEndian: true, out _);
            bytes.Slice(0, 6).CopyTo(ms.Slice(2));
            return DateTimeOffset.FromUnixTimeMilliseconds(BinaryPrimitives.ReadInt64BigEndian(ms)).UtcDateTime;
        }
    }
}

namespace RT.Comb.AspNetCore
{
    public static class CombServiceCollectionExtensions
    {
        public static IServiceCollection AddSqlCombGuidWithUnixDateTime(this IServiceCollection services)
            => services.AddSingleton<ICombProvider, SqlCombProvider>();

        public static IServiceCollection AddSqlCombGuidWithSqlDateTime(this IServiceCollection services)
            => services.AddSingleton<ICombProvider, SqlDateTimeCombProvider>();

        public static IServiceCollection AddPostgreSqlCombGuidWithUnixDateTime(this IServiceCollection services)
            => services.AddSingleton<ICombProvider, PostgreSqlCombProvider>();
    }
}
