using System;
using System.Collections.Generic;

namespace GeServerAgent.Utility
{
    /// <summary>Drawing lots.</summary>
    public static class LotUtil
    {
        static readonly Random _random = new Random();

        /// <summary>One of the items, each as likely; the type's default when there are none.</summary>
        public static T Draw<T>(IList<T> items)
        {
            if (items == null || items.Count == 0)
            {
                return default(T);
            }
            lock (_random)
            {
                return items[_random.Next(items.Count)];
            }
        }
    }
}
