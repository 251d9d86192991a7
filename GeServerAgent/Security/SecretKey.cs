using System;
using System.Threading;

namespace GeServerAgent.Security
{
    /// <summary>Hands out the masks that the secret values are kept under.</summary>
    internal static class SecretKey
    {
        private static readonly ThreadLocal<Random> random = new ThreadLocal<Random>(() => new Random(Guid.NewGuid().GetHashCode()));

        public static int Next() => random.Value.Next(int.MinValue, int.MaxValue);
    }
}
