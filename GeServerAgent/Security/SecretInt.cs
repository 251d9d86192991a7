/*
 * Keeps an int as a random key and the value XORed with it, and gets the value back by XORing the
 * two again. Conversions, equality, hashing, ordering and ToString all go through Value, so
 * callers only ever see the plain number.
 */
using System;
using Newtonsoft.Json;

namespace GeServerAgent.Security
{
    /// <summary>
    /// An int kept masked in memory. It reads and writes as a plain int (implicit conversions,
    /// <see cref="Value"/>), compares by value, and is written to JSON as the plain number.
    /// </summary>
    [JsonConverter(typeof(SecretJsonConverter))]
    public sealed class SecretInt : IComparable, IComparable<SecretInt>, IEquatable<SecretInt>
    {
        private int _key;
        private int _masked;

        public SecretInt() : this(0)
        {
        }

        public SecretInt(int value)
        {
            Value = value;
        }

        public int Value
        {
            get => _masked ^ _key;
            set
            {
                // Each write draws a fresh key, so the same number stored twice leaves different
                // fields; 5 with key 3 is kept as 6, and 6 ^ 3 gives 5.
                _key = SecretKey.Next();
                _masked = value ^ _key;
            }
        }

        /// <summary>
        /// A null instance converts to 0.
        /// </summary>
        public static implicit operator int(SecretInt value) => ReferenceEquals(value, null) ? 0 : value.Value;

        public static implicit operator SecretInt(int value) => new SecretInt(value);

        public static bool operator ==(SecretInt a, SecretInt b)
        {
            // Two nulls are equal; one null against a value is not.
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return ReferenceEquals(a, b);
            return a.Value == b.Value;
        }

        public static bool operator !=(SecretInt a, SecretInt b) => !(a == b);

        public bool Equals(SecretInt other) => this == other;

        /// <summary>
        /// A boxed int with the same value also counts as equal.
        /// </summary>
        public override bool Equals(object obj) => obj is SecretInt other ? this == other : obj is int plain && Value == plain;

        public override int GetHashCode() => Value.GetHashCode();

        public int CompareTo(SecretInt other) => ReferenceEquals(other, null) ? 1 : Value.CompareTo(other.Value);

        public int CompareTo(object obj) => obj is int plain ? Value.CompareTo(plain) : CompareTo(obj as SecretInt);

        public override string ToString() => Value.ToString();
    }
}
