using System.Collections.Generic;

namespace GeServerAgent.Utility
{
    /// <summary>
    /// A hash map made with a starting capacity; it behaves as Dictionary does.
    /// </summary>
    public class HashMap<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public HashMap(int capacity) : base(capacity)
        {
        }
    }
}
