// Stand-in for Unity's UnityEngine.Playables: plain behaviour, state is kept, nothing is played.
namespace UnityEngine
{
    /// <summary>A name that stands for a string, compared by value.</summary>
    public struct PropertyName : System.IEquatable<PropertyName>
    {
        private readonly string m_Name;

        public PropertyName(string name)
        {
            m_Name = name ?? string.Empty;
        }

        public bool Equals(PropertyName other)
        {
            return (m_Name ?? string.Empty) == (other.m_Name ?? string.Empty);
        }

        public override bool Equals(object obj)
        {
            return obj is PropertyName other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (m_Name ?? string.Empty).GetHashCode();
        }

        public static implicit operator PropertyName(string name)
        {
            return new PropertyName(name);
        }

        public override string ToString()
        {
            return m_Name ?? string.Empty;
        }
    }
}
