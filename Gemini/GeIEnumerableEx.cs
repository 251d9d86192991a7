/*
 * Runs a callback on every element of a sequence; a null callback still walks the sequence.
 */
using System;
using System.Collections.Generic;

namespace Gemini
{
    public static class GeIEnumerableEx {
        
        public static void CallBackTarget<T>(this IEnumerable<T> items, Action<T> callBack) {
            foreach(var item in items)
                callBack?.Invoke(item);
        }
    }
}
