using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// List pool.
    /// </summary>
    internal static class ListPool<T>
    {
        // Object pool to avoid allocations.
        private static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(null,
            l => l.Clear());

        /// <summary>
        /// List を取得を行います
        /// </summary>
        public static List<T> Get()
        {
            // Lists are cleared on release, so a list from here starts empty. A released list must
            // not be used again.
            return s_ListPool.Get();
        }

        /// <summary>
        /// プールに List を返却を行います
        /// </summary>
        /// <param name="toRelease"></param>
        public static void Release(List<T> toRelease)
        {
            s_ListPool.Release(toRelease);
        }
    }
}
