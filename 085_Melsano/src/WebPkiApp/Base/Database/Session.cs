/*
 * Maps one row of an SQLite table through sqlite-net attributes: an auto-numbered Id key, an
 * indexed Guid of at most 50 characters, and browser and system text.
 */
using SQLite;
using System;

namespace Melsano.WebPkiApp.Base.Database
{
    public class Session
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [MaxLength(50), Indexed]
        public string Guid { get; set; }

        [MaxLength(200)]
        public string Browser { get; set; }

        [MaxLength(200)]
        public string OperatingSystem { get; set; }

        public string KeyB64 { get; set; }

        public string EncodedXYB64 { get; set; }

        public DateTime UpdateDateUtc { get; set; }
    }
}
