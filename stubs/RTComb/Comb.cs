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

        public static IServiceCollection AddPostgreSqlCombGuidWithUnixDateTime(this IServiceCollection services)
            => services.AddSingleton<ICombProvider, PostgreSqlCombProvider>();
    }
}
