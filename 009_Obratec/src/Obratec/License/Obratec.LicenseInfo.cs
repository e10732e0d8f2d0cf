/*
 * A serializable, mutable record of one license entry: identifier, count, status, expiry, floating
 * flag and source text. The constructor fills all six fields, and each property reads or writes
 * its backing field directly with no checks.
 */
using System;

namespace Obratec.License
{
    /// <summary>
    /// Runtime serialization stores the private fields by name, so renaming them can break reading
    /// data that was already serialized.
    /// </summary>
    [Serializable()]
    public class LicenseInfo
    {
        /// <summary>
        /// Null source, negative count or a past expire are stored as given.
        /// </summary>
        public LicenseInfo(short id, short count, LicenseStatus status, DateTime expire, bool floating, string source)
        {
            this.id = id;
            this.count = count;
            this.status = status;
            this.expire = expire;
            this.floating = floating;
            this.source = source;
        }

        private short id;
        public short Id { get { return id; } set { id = value; } }

        private short count;
        public short Count { get { return count; } set { count = value; } }

        private LicenseStatus status;
        public LicenseStatus Status { get { return status; } set { status = value; } }

        private DateTime expire;
        public DateTime Expire { get { return expire; } set { expire = value; } }

        private bool floating;
        public bool Floating { get { return floating; } set { floating = value; } }

        private string source;
        public string Source { get { return source; } set { source = value; } }
    }
}
