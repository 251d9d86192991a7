/*
 * Walks a list asynchronously, passing each element and its index to a callback, stopping when it
 * returns false and awaiting TaskUtil.Delay(67) between batches.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using GeServerAgent.Utility;

namespace Gemini
{
    public static class ListExtensions
    {
        public static async Task BufferEach<T>(this List<T> list, Func<T, int, bool> action, int buffer = 20)
        {
            var bufferCnt = 0;
            var totalIndex = 0;

            foreach (var e in list)
            {
                if (false == action(e, totalIndex))
                {
                    break;
                }
                else
                {
                    bufferCnt++;
                    totalIndex++;
                }

                // Strictly greater, so with buffer 20 the pause comes after every 21 accepted
                // elements.
                if (buffer < bufferCnt)
                {
                    await TaskUtil.Delay(67);
                    bufferCnt = 0;
                }
            }
        }
    }
}
