/*
 * Keeps a long as a random key and the value XORed with it, and gets the value back by XORing the
 * two again. Conversions, equality, hashing, ordering and ToString all go through Value, so
 * callers only ever see the plain number.
 */
using System;
using Newtonsoft.Json;

namespace GeServerAgent.Security
{
    /// <summary>
    /// A long kept masked in memory. It reads and writes as a plain long (implicit conversions,
    /// <see cref="Value"/>), compares by value, and is written to JSON as the plain number.
    /// </summary>
    [JsonConverter(typeof(SecretJsonConverter))]
    public sealed class SecretLong : IComparable, IComparable<SecretLong>, IEquatable<SecretLong>
    {
        private long _key;
        private long _masked;

        public SecretLong() : this(0)
        {
        }

        public SecretLong(long value)
        {
            Value = value;
        }

        public long Value
        {
            get => _masked ^ _key;
            set
            {
                // The key is SecretKey.Next's int widened to long and is drawn again on each
                // write; since (v ^ k) ^ k equals v, the getter always returns the stored value.
                _key = SecretKey.Next();
                _masked = value ^ _key;
            }
        }

        /// <summary>
        /// A null instance converts to 0.
        /// </summary>
        public static implicit operator long(SecretLong value) => ReferenceEquals(value, null) ? 0 : value.Value;

        public static implicit operator SecretLong(long value) => new SecretLong(value);

        public static bool operator ==(SecretLong a, SecretLong b)
        {
            // Two nulls are equal; one null against a value is not.
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return ReferenceEquals(a, b);
            return a.Value == b.Value;
        }

        public static bool operator !=(SecretLong a, SecretLong b) => !(a == b);

        public bool Equals(SecretLong other) => this == other;

        public override bool Equals(object obj) => obj is SecretLong other ? this == other : obj is long plain && Value == plain;

        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>
        /// A null other counts as smaller, so values sort after null.
        /// </summary>
        public int CompareTo(SecretLong other) => ReferenceEquals(other, null) ? 1 : Value.CompareTo(other.Value);

        public int CompareTo(object obj) => obj is long plain ? Value.CompareTo(plain) : CompareTo(obj as SecretLong);

        public override string ToString() => Value.ToString();
    }
}
