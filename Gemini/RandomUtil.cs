/*
 * Random helpers built on UnityEngine.Random's shared generator. They cover booleans, points on
 * circles and rect borders, vectors, rects and colors, plus extension methods that shuffle, pick
 * or pop list elements, and a weighted Picker. Every call draws from the global Unity random
 * state. Seeding that state with Random.InitState makes results repeatable, and any other code
 * that draws from it shifts the sequence.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

namespace Gemini
{
    public static class RandomUtil
    {
        // Returns random bool with probability.
        public static bool Bool(float probability = 0.5f)
        {
            // Random.value lies in [0, 1], so probability 0 always gives false, and probability 1
            // gives true except when value comes out exactly 1.
            return UnityEngine.Random.value < probability;
        }
        
        // Returns random point on circle.
        public static Vector2 OnCircle(float radius = 1f)
        {
            // The angle is in radians and the radius is fixed, so the point lies on the circle
            // itself, not inside it; radius 2 at angle π/2 gives about (0, 2).
            float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            return new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
        }
        public static Vector2 OnCircle(float radius, float minAngle, float maxAngle)
        {
            // minAngle and maxAngle are radians too, measured counterclockwise from the positive x
            // axis.
            float angle = UnityEngine.Random.Range(minAngle, maxAngle);
            return new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
        }
        
        // Returns the point on rect.
        public static Vector2 OnRect(Rect rect)
        {
            // Float Random.Range includes both ends, so the point can be anywhere inside the rect
            // or on its edge.
            return new Vector2(UnityEngine.Random.Range(rect.xMin, rect.xMax), UnityEngine.Random.Range(rect.yMin, rect.yMax));
        }
        
        // Returns random point on border of rect.
        public static Vector2 OnBorder(Rect rect)
        {
            // A rect that fails IsValid falls back to its position, the xMin/yMin corner, instead
            // of walking the perimeter.
            if (rect.IsValid() == false)
            {
                return rect.position;
            }
            
            // sum is a distance along the perimeter 2(w+h), consumed edge by edge in the order
            // bottom, top, left, right, which spreads points evenly by length. Example for a 4×2
            // rect at the origin: sum 5 leaves 1 after the bottom edge and gives (1, 2) on the
            // top; sum 9 leaves 1 after both 4-long edges and gives (0, 1) on the left; sum 11
            // leaves 1 after the left edge and gives (4, 1).
            float sum = UnityEngine.Random.Range(0f, 2f * (rect.width + rect.height));
            
            if (sum < rect.width)
            {
                return new Vector2(rect.xMin + sum, rect.yMin);
            }
            sum -= rect.width;
            if (sum < rect.width)
            {
                return new Vector2(rect.xMin + sum, rect.yMax);
            }
            sum -= rect.width;
            if (sum < rect.height)
            {
                return new Vector2(rect.xMin, rect.yMin + sum);
            }
            sum -= rect.height;
            return new Vector2(rect.xMax, rect.yMin + sum);
        }
        
        public static Vector2 Vector2(float min, float max)
        {
            // Uses the same range on both axes.
            return Vector2(min, max, min, max);
        }
        public static Vector2 Vector2(float xMin, float xMax, float yMin, float yMax)
        {
            return new Vector2(UnityEngine.Random.Range(xMin, xMax), UnityEngine.Random.Range(yMin, yMax));
        }
        public static Rect Rect(float xMin, float xMax, float yMin, float yMax, float wMin, float wMax, float hMin, float hMax)
        {
            // Position and size are drawn independently, so a rect's size does not depend on where
            // it lands.
            return new Rect(UnityEngine.Random.Range(xMin, xMax), UnityEngine.Random.Range(yMin, yMax),
                UnityEngine.Random.Range(wMin, wMax), UnityEngine.Random.Range(hMin, hMax));
        }
        public static Color Color()
        {
            // Alpha is random too, unlike ColorRGB's default of fully opaque.
            return ColorRGB(UnityEngine.Random.Range(0f, 1f));
        }
        public static Color ColorRGB(float alpha = 1f)
        {
            return new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), alpha);
        }
        
        // Shuffle sequence for list.
        public static void Shuffle<T>(this IList<T> list)
        {
            if (list == null || list.Count <= 1)
            {
                return;
            }
            
            // Fisher–Yates shuffle from the end. The int Random.Range excludes its max, so i + 1
            // lets element i stay where it is, and every permutation is equally likely. Lists of 0
            // or 1 items are left untouched.
            for (int i = list.Count - 1; i > 0; --i)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                var save = list[j];
                list[j] = list[i];
                list[i] = save;
            }
        }
        
        // Pick random element from enumerable.
        public static T Pick<T>(this IEnumerable<T> e)
        {
            if (e == null)
            {
                return default;
            }
            // Count() walks the whole sequence and ElementAtOrDefault walks it again, so the
            // enumerable is enumerated twice and must yield the same items both times. On an empty
            // sequence Random.Range(0, 0) returns 0 and ElementAtOrDefault yields default.
            int count = e.Count();
            return e.ElementAtOrDefault(UnityEngine.Random.Range(0, count));
        }
        public static T Pick<T>(this IEnumerable<T> e, T defaultValue)
        {
            if (e == null)
            {
                return defaultValue;
            }
            int count = e.Count();
            // An empty sequence returns defaultValue instead of default.
            if (count == 0)
            {
                return defaultValue;
            }
            return e.ElementAt(UnityEngine.Random.Range(0, count));
        }
        
        // Pick and remove random element from list.
        public static T PickAndPop<T>(this IList<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return default;
            }
            // RemoveAt shifts every later element down, so popping costs up to the list's length.
            int index = UnityEngine.Random.Range(0, list.Count);
            var element = list[index];
            list.RemoveAt(index);
            return element;
        }

        // Convert to string 'enumerable' value for debug.
        public static string ExpandToString<T>(this IEnumerable<T> e)
        {
            if (e == null)
            {
                return "null";
            }
            
            var sb = new StringBuilder();
            
            sb.Append("{");
            foreach (var v in e)
            {
                sb.Append(v.ToString());
                sb.Append(", ");
            }
            // The builder holds just "{" until an element is appended, so a length above 1 means
            // at least one element and a trailing ", " to strip. {1, 2} comes out as "{1, 2}" and
            // an empty sequence as "{}".
            if (sb.Length > 1)
            {
                sb.Remove(sb.Length - 2, 2);
            }
            sb.Append("}");

            return sb.ToString();
        }
        
        // Item picker has weight each items.
        public class Picker<T>
        {
            private struct Item
            {
                public T value;
                public float weight;
                
                public Item(T value, float weight)
                {
                    this.value = value;
                    this.weight = weight;
                }
            }
            
            private List<Item> items = new List<Item>();
            /// <summary>
            /// Running total of all weights in items; Add and PickAndPop keep it in step with the
            /// list.
            /// </summary>
            private float sum;

            public bool Empty => items.Count == 0;
            
            public void Add(T value, float weight = 1f)
            {
                sum += weight;
                items.Add(new Item(value, weight));
            }

            public T Pick()
            {
                // r is a point in [0, sum], and items are walked in insertion order, subtracting
                // weights until r drops to 0 or below, so each item's chance is proportional to
                // its weight. Example: weights A=1 and B=3 give sum 4; r=2.5 becomes 1.5 after A
                // and -1.5 after B, so B is chosen, as it is for any r above 1. With no items the
                // loop never runs and default is returned.
                float r = UnityEngine.Random.Range(0f, sum);
                foreach (var item in items)
                {
                    r -= item.weight;
                    if (r <= 0f)
                    {
                        return item.value;
                    }
                }
                return default;
            }

            public T PickAndPop()
            {
                float r = UnityEngine.Random.Range(0f, sum);
                for (int i = 0; i < items.Count; ++i)
                {
                    var item = items[i];
                    r -= item.weight;
                    if (r <= 0f)
                    {
                        // Subtracting the weight keeps sum equal to the remaining weights, so
                        // later picks stay proportional.
                        sum -= item.weight;
                        items.RemoveAt(i);
                        return item.value;
                    }
                }
                return default;
            }
        }
    }
}
