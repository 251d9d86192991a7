namespace Gemini
{

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class AlgoUtil
    {
        /// <summary>
        /// Lower Bound を求める
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <typeparam name="V">比較値</typeparam>
        /// <param name="sortedList">ソート済みリスト</param>
        /// <param name="value">比較値</param>
        /// <param name="compare">比較関数</param>
        /// <returns>Lower BoundのIndex</returns>
        public static int FindLowerBound<T, V>(this IList<T> sortedList, V value, LessCompare<T, V> compare)
        {
            if (sortedList == null || sortedList.Count == 0)
            {
                return 0;
            }

            // Checking the last element first guarantees that the loop below always ends on a
            // valid index.
            if (compare(sortedList.Last(), value))
            {
                return sortedList.Count; // 見つからなかった
            }

            int left = 0;
            int right = sortedList.Count - 1;

            // For the list [1,3,3,5] with value 3, the loop narrows left and right to index 1.
            while (left < right)
            {
                // left and right never exceed Count - 1, so the sum only overflows for lists of
                // more than about a billion elements.
                int mid = (left + right) / 2;
                if (compare(sortedList[mid], value))
                {
                    left = mid + 1;
                }
                else
                {
                    right = mid;
                }
            }

            return left;
        }

        /// <summary>
        /// ソート済みリストに挿入する
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="sortedList">ソート済みリスト</param>
        /// <param name="value">値</param>
        /// <param name="compare">比較関数</param>
        public static void InsertAtLowerBound<T>(this IList<T> sortedList, T value, LessCompare<T, T> compare)
        {
            // Inserting at the lower bound puts the new item before any equal items, which keeps
            // the list sorted.
            sortedList.Insert(sortedList.FindLowerBound(value, compare), value);
        }

        /// <summary>
        /// リスト内で交換する
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="list">リスト</param>
        /// <param name="i">要素0</param>
        /// <param name="j">要素1</param>
        public static void Swap<T>(this IList<T> list, int i, int j)
        {
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }

        /// <summary>
        /// リストを指定した値で埋める
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="list">リスト</param>
        /// <param name="value">埋める値</param>
        public static void Fill<T>(this IList<T> list, T value)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = value;
            }
        }

        /// <summary>
        /// 重複を許さずにリストへ追加する
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="list">リスト</param>
        /// <param name="value">値</param>
        public static void AddUnique<T>(this IList<T> list, T value)
        {
            foreach (var a in list)
            {
                // Calls Equals on each element, so a list holding null throws here.
                if (a.Equals(value))
                {
                    return;
                }
            }
            list.Add(value);
        }
        /// <summary>
        /// リストからindex番目の要素を取り出して返す
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="list">リスト</param>
        /// <param name="index">index</param>
        /// <returns>取り出した要素</returns>
        public static T Pop<T>(this IList<T> list, int index)
        {
            // An out-of-range index or a null list returns default(T) instead of throwing, so
            // callers cannot tell that case apart from a stored default value.
            if (list ==null || index < 0 || list.Count <= index)
            {
                return default(T);
            }
            var value = list[index];
            list.RemoveAt(index);
            return value;
        }

        /// <summary>
        /// リストの先頭の要素を取り出して返す
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="list">リスト</param>
        /// <returns>取り出した要素</returns>
        public static T PopFirst<T>(this IList<T> list)
        {
            if (list == null)
            {
                return default(T);
            }
            return list.Pop(0);
        }

        /// <summary>
        /// リストの末尾の要素を取り出して返す
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="list">リスト</param>
        /// <returns>取り出した要素</returns>
        public static T PopLast<T>(this IList<T> list)
        {
            if (list == null)
            {
                return default(T);
            }
            // An empty list gives index -1, which Pop treats as out of range and answers with
            // default(T).
            return list.Pop(list.Count - 1);
        }

        /// <summary>
        /// 最初に見つかったインデックスを取得する
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="e">リスト</param>
        /// <param name="value">値</param>
        /// <returns>インデックス</returns>
        public static int? FirstIndex<T>(this IEnumerable<T> e, T value)
        {
            // Throws if the sequence contains a null element, because Equals is called on the
            // element.
            return e.FirstIndex(x => x.Equals(value));
        }

        /// <summary>
        /// 最初に条件を満たしたインデックスを取得する
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="e">リスト</param>
        /// <param name="pred">条件</param>
        /// <returns>インデックス</returns>
        public static int? FirstIndex<T>(this IEnumerable<T> e, Predicate<T> pred)
        {
            var i = 0;
            foreach (var x in e) {
                if (pred(x))
                {
                    return i;
                }
                i++;
            }
            // A null result means no element matched.
            return null;
        }

        /// <summary>
        /// 最大値のインデックスを取得
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="e">リスト</param>
        /// <param name="compare">比較関数</param>
        /// <returns>インデックス</returns>
        public static int MaxIndex<T>(this IEnumerable<T> e, LessCompare<T, T> compare)
        {
            var it = e.GetEnumerator();
            // An empty sequence returns -1.
            if (!it.MoveNext())
            {
                return -1;
            }
            var value = it.Current;
            var index = 0;
            var i = 1;
            while (it.MoveNext())
            {
                // Only a strictly greater value replaces the current one, so ties keep the
                // earliest index.
                if (compare(value, it.Current))
                {
                    value = it.Current;
                    index = i;
                }
                i++;
            }
            return index;
        }

        /// <summary>
        /// リストの差分を求める
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="aList">リストA</param>
        /// <param name="bList">リストB</param>
        /// <returns>差分</returns>
        public static IEnumerable<T> Diff<T>(this IEnumerable<T> aList, IEnumerable<T> bList)
        {
            return aList.Diff(bList, (x, y) => x.Equals(y));
        }
        /// <summary>
        /// リストの差分を求める
        /// </summary>
        /// <typeparam name="T">リストの要素</typeparam>
        /// <param name="aList">リストA</param>
        /// <param name="bList">リストB</param>
        /// <param name="compare">比較関数</param>
        /// <returns>差分</returns>
        public static IEnumerable<T> Diff<T>(this IEnumerable<T> aList, IEnumerable<T> bList, Func<T, T, bool> compare)
        {
            // Yields the elements of aList that have no match in bList, in aList order. bList is
            // scanned once per element, so this is O(n·m), and it runs lazily on enumeration.
            foreach (var x in aList)
            {
                var found = false;
                foreach (var y in bList)
                {
                    if (compare(x, y))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    yield return x;
                }
            }
        }

        /// <summary>
        /// より小さいかを判定する関数に使うdelegate
        /// </summary>
        /// <typeparam name="T">判定される要素の型</typeparam>
        /// <typeparam name="V">比較する値の型</typeparam>
        /// <param name="left">判定される要素</param>
        /// <param name="right">比較する値</param>
        /// <returns>より小さければ真</returns>
        public delegate bool LessCompare<T, V>(T left, V right);
    }
}
