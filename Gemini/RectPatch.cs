/*
 * Represents an area as a list of axis-aligned rects that other code reads by index. Add subtracts
 * the new rect from every existing one with Minus before storing it, and Remove(Rect) subtracts
 * the same way, so area is not counted twice when the rects start out disjoint. CutX, CutY and
 * ClearDisconnecteds split or filter the list in place. Random sampling weights rects by area, and
 * positions are stored as Point values: an index plus coordinates normalized to that rect, which
 * GetLocation turns back into a position. Methods that rebuild the list can change indices, so
 * stored Points can go stale.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using UnityEngine;

namespace Gemini
{
    // Multiple rects union list.
    public class RectPatch
    {
        private List<Rect> rects = new List<Rect>();
        /// <summary>
        /// AsReadOnly wraps the current list, so methods that replace rects with a new list leave
        /// an earlier wrapper pointing at the old one.
        /// </summary>
        public ReadOnlyCollection<Rect> Rects => rects.AsReadOnly();
        
        public RectPatch()
        {
        }
        
        public RectPatch Copy()
        {
            var copy = new RectPatch();
            // Rect is a struct, so AddRange copies the values and the copy can be changed without
            // touching this patch.
            copy.rects.AddRange(rects);
            return copy;
        }
        
        public void Clear()
        {
            rects.Clear();
        }
        
        // Returns the point on rect patch.
        public Vector2 GetLocation(Point p)
        {
            // p.p is in normalized 0 to 1 coordinates of rects[p.i]; (0.5, 0.5) maps to that
            // rect's center.
            return Rect.NormalizedToPoint(rects[p.i], p.p);
        }
        
        public int GetRandomIndex()
        {
            var picker = new RandomUtil.Picker<int>();
            for (int i = 0; i < rects.Count; ++i)
            {
                // Weighting by area makes a rect of area 3 three times as likely as one of area 1.
                // Combined with a uniform point inside the chosen rect, this spreads samples
                // evenly over the patch's area.
                picker.Add(i, rects[i].Area());
            }
            return picker.Pick();
        }
        
        public Point GetRandomPoint()
        {
            int index = GetRandomIndex();
            // OnRect returns an absolute position, and GetLocation reads p as normalized.
            // The position is therefore normalized inside the rect before it is stored.
            return new Point(index, Rect.PointToNormalized(rects[index], RandomUtil.OnRect(rects[index])));
        }
        
        public Vector2 GetRandomLocation()
        {
            return GetLocation(GetRandomPoint());
        }
        
        // Returns the area of patch.
        public float Area()
        {
            if (rects.Count == 0)
            {
                return 0f;
            }
            // Sums each rect's area, so it equals the covered area only while the rects do not
            // overlap.
            return rects.Sum(r => r.Area());
        }
        
        // Returns all overlapped indices in enumerator.
        public IEnumerable<int> FindOverlaps(Rect rect)
        {
            for (int i = 0; i < rects.Count; ++i)
            {
                // Unity's Rect.Overlaps is strict, so rects that only share an edge are not
                // reported.
                if (rects[i].Overlaps(rect))
                {
                    yield return i;
                }
            }
        }

        // Returns all connected indices in enumerator.
        public IEnumerable<int> FindConnecteds(Rect rect)
        {
            for (int i = 0; i < rects.Count; ++i)
            {
                if (rects[i].IsConnected(rect))
                {
                    yield return i;
                }
            }
        }
        
        // Returns all adjacented indices in enumerator.
        public IEnumerable<int> FindAdjacents(int index)
        {
            for (int i = 0; i < rects.Count; ++i)
            {
                // rects[index] is compared against every other rect; the rect itself is skipped.
                if (i != index && rects[index].IsAdjacent(rects[i]) != 0)
                {
                    yield return i;
                }
            }
        }

        // Returns the first 'index' of rect that contains 'point' from local point.
        public int? Contains(Vector2 p)
        {
            for (int i = 0; i < rects.Count; ++i)
            {
                // Rects are checked in list order and the first that contains p wins.
                if (rects[i].Contains(p))
                {
                    return i;
                }
            }
            return null;
        }
        
        // Returns 'true' if the patch contains other rect.
        public bool Contains(Rect r, float tolerance = 0.00001f)
        {
            if (rects.Count == 0)
            {
                return false;
            }
            // Each rect contributes its intersection area with r, and r counts as contained when
            // the total matches r's area within tolerance per Util.Close. Each piece's area is
            // counted separately, so this relies on the rects not overlapping one another inside
            // r.
            float sum = rects.Sum(s =>
            {
                var ret = s.Intersects(r);
                return ret != null ? ret.Value.Area() : 0f;
            });
            return Util.Close(sum, r.Area(), tolerance);
        }

        // Returns the first hit point from 'rayOrigin' to 'rayDirection' direction.
        public Point? Raycast(Vector2 rayOrigin, Vector2 rayDirection)
        {
            var raycast = new Gemini.Geom.Raycast2d(rayOrigin, rayDirection);
            
            Point? hit = null;
            float firstDistance = -1f;
            
            for (int i = 0; i < rects.Count; ++i)
            {
                var ret = raycast.Hits(rects[i]);
                if (ret == null)
                {
                    continue;
                }
                
                // A null ret means the rect was missed, and among the hits the smallest distance
                // wins. The hit position is stored normalized to the rect it hit, like the points
                // from GetRandomPoint.
                if (hit == null || ret < firstDistance)
                {
                    hit = new Point(i, Rect.PointToNormalized(rects[i], raycast.GetPoint(ret.Value)));
                    firstDistance = ret.Value;
                }
            }
            
            return hit;
        }

        // Returns the center of all rect's weight center.
        public Vector2 CalcWeightCenter()
        {
            if (rects.Count == 0)
            {
                return Vector2.zero;
            }
            // A running area-weighted mean: each step moves the center toward the new rect by that
            // rect's share of the area so far. Example: area 1 at (0,0) then area 3 at (4,0) gives
            // rate 3/4 and center (3,0), which is (1·0 + 3·4)/4.
            Vector2 center = rects[0].center;
            float sumArea = rects[0].Area();
            for (int i = 1; i < rects.Count; ++i)
            {
                var r = rects[i];
                sumArea += r.Area();
                float rate = r.Area() / sumArea;
                center = Vector2.Lerp(center, r.center, rate);
            }
            return center;
        }
        
        // Returns bounds of patch.
        public Rect CalcBounds()
        {
            if (rects.Count == 0)
            {
                return Rect.zero;
            }
            var r = rects[0];
            for (int i = 1; i < rects.Count; ++i)
            {
                var s = rects[i];
                // Grows the box by taking the smallest mins and largest maxes of each rect in
                // turn; an empty patch gives Rect.zero.
                r = Rect.MinMaxRect(Mathf.Min(r.xMin, s.xMin), Mathf.Min(r.yMin, s.yMin), Mathf.Max(r.xMax, s.xMax), Mathf.Max(r.yMax, s.yMax));
            }
            return r;
        }

        // Returns 'true' if the patch is connected with target rect.
        public bool IsConnected(Rect r)
        {
            // Touching counts as connected: a rect either overlaps r or gives a nonzero IsAdjacent
            // result with it.
            return rects.Any(s => s.Overlaps(r) || s.IsAdjacent(r) != 0);
        }
        
        // Returns 'true' if the patch is connected with other patch.
        public bool IsConnected(RectPatch patch)
        {
            // True as soon as any rect of this patch connects to any rect of the other patch.
            return rects.Any(r => patch.IsConnected(r));
        }
        
        // Cut all rect_s in patch with horizontal ray ahead from 'x'.
        public void CutX(float x)
        {
            var items = new List<Rect>();
            foreach (var rect in rects)
            {
                // Every piece CutX returns is kept and null ones are dropped, so the rect count
                // can grow and all indices are rebuilt.
                var ret = rect.CutX(x);
                if (ret.left != null)
                {
                    items.Add(ret.left.Value);
                }
                if (ret.right != null)
                {
                    items.Add(ret.right.Value);
                }
            }
            rects = items;
        }
        
        // Cut all rect_s in patch with vertical ray ahead from 'y'.
        public void CutY(float y)
        {
            var items = new List<Rect>();
            foreach (var rect in rects)
            {
                // Same as CutX, keeping the bottom and top pieces.
                var ret = rect.CutY(y);
                if (ret.bottom != null)
                {
                    items.Add(ret.bottom.Value);
                }
                if (ret.top != null)
                {
                    items.Add(ret.top.Value);
                }
            }
            rects = items;
        }

        // Cut indexed rect with horizontal ray ahead from 'x'.
        public void CutX(int index, float x)
        {
            var ret = rects[index].CutX(x);
            // Nothing changes unless x splits the rect into two. The left piece keeps the index,
            // so existing indices stay valid, and the right piece is appended at the end.
            if (ret.left == null || ret.right == null)
            {
                return;
            }
            rects[index] = ret.left.Value;
            rects.Add(ret.right.Value);
        }
        
        // Cut indexed rect with vertical ray ahead from 'y'.
        public void CutY(int index, float y)
        {
            var ret = rects[index].CutY(y);
            if (ret.bottom == null || ret.top == null)
            {
                return;
            }
            // The bottom piece keeps the index and the top piece goes to the end, mirroring CutX.
            rects[index] = ret.bottom.Value;
            rects.Add(ret.top.Value);
        }

        // Add rect into patch.
        public void Add(Rect r)
        {
            var items = new List<Rect>();
            // The new rect goes first at index 0, and every existing rect is replaced by its
            // pieces outside r. That way r wins where they overlap, and all earlier indices shift.
            items.Add(r);
            
            foreach (var rect in rects)
            {
                items.AddRange(Minus(rect, r));
            }
            
            rects = items;
        }
        
        // Add connected rect into patch.
        public void Extend(Rect r)
        {
            // An empty patch accepts any rect; otherwise the rect must overlap or be adjacent to
            // one already present, or it is ignored.
            if (rects.Count == 0 || IsConnected(r))
            {
                Add(r);
            }
        }

        // Find connected rect indices of rect.
        public IEnumerable<int> FindConnecteds(int index)
        {
            // Depth-first walk over adjacency using a stack; the closed set stops a rect reached
            // twice from being yielded twice. Results are lazy and start with index itself, and
            // each visited rect scans the whole list through FindAdjacents. Only adjacency is
            // followed, not overlap.
            var opened = new Stack<int>();
            var closed = new HashSet<int>();
            
            opened.Push(index);
            while (opened.Count > 0)
            {
                // DFS
                int item = opened.Pop();
                if (closed.Contains(item))
                {
                    continue;
                }
                yield return item;
                closed.Add(item);

                foreach (int adjacent in FindAdjacents(item))
                {
                    opened.Push(adjacent);
                }
            }
        }
        
        private class ConnectedComponent
        {
            public List<int> indices = new List<int>();
            public float area;
        }
        
        // Clear disconnected rects from patch.
        public void ClearDisconnecteds(int maxConnectedsCount)
        {
            var connecteds = new List<ConnectedComponent>();
            var pickeds = new HashSet<int>();
            var opened = new Stack<int>();

            // calculate connecteds
            for (int i = 0; i < rects.Count; ++i)
            {
                if (pickeds.Contains(i))
                {
                    continue;
                }

                // DFS
                opened.Push(i);
                // Each unvisited i seeds a new component, filled by the same adjacency walk as
                // FindConnecteds, so every rect ends up in exactly one component.
                connecteds.Add(new ConnectedComponent());
                while (opened.Count > 0)
                {
                    int item = opened.Pop();
                    if (pickeds.Contains(item))
                    {
                        continue;
                    }
                    pickeds.Add(item);

                    connecteds.Last().indices.Add(item);
                    connecteds.Last().area += rects[item].Area();

                    foreach (int adjacent in FindAdjacents(item))
                    {
                        if (pickeds.Contains(adjacent))
                        {
                            continue;
                        }
                        opened.Push(adjacent);
                    }
                }
            }
            
            // Components are ranked by total area; OrderByDescending is stable, so ties keep
            // discovery order.
            connecteds = connecteds.OrderByDescending(c => c.area).ToList();

            var items = new List<Rect>();
            // Only the largest maxConnectedsCount components survive. Example: component areas 5,
            // 2 and 8 with a limit of 2 keep 8 and 5. A limit of 0 or less empties the patch, and
            // surviving rects are re-listed component by component, so indices change.
            int count = Mathf.Min(connecteds.Count, maxConnectedsCount);
            for (int i = 0; i < count; ++i)
            {
                var connected = connecteds[i];
                items.AddRange(connected.indices.Select(j => rects[j]));
            }
            
            rects = items;
        }

        // Remove rect at index from patch.
        public void Remove(int index)
        {
            // Removes by position; later rects shift down one index.
            rects.RemoveAt(index);
        }

        // Remove rect from patch.
        public void Remove(Rect rem)
        {
            var items = new List<Rect>();
            foreach (var rect in rects)
            {
                // Every rect loses the part inside rem; rects outside it pass through unchanged.
                items.AddRange(Minus(rect, rem));
            }
            rects = items;
        }
        
        private IEnumerable<Rect> Minus(Rect target, Rect remove)
        {
            // Only overlapping targets are split; others come back whole.
            if (target.Overlaps(remove) == false)
            {
                yield return target;
                yield break;
            }

            {
                RectExtensions.CutXResult ret;
                
                // Splits target into up to four strips outside remove: full-height strips to the
                // left and right, then bottom and top strips of the middle column, and drops the
                // part inside remove. Example: (0,0)-(10,10) minus (3,3)-(6,6) yields x 0-3 full
                // height, x 6-10 full height, then x 3-6 with y 0-3 and with y 6-10.
                if (target.xMin < remove.xMin)
                {
                    ret = target.CutX(remove.xMin);
                    yield return ret.left.Value;
                    if (ret.right == null)
                    {
                        yield break;
                    }
                    // target narrows to what is left, so later cuts split only that part.
                    target = ret.right.Value;
                }
                
                if (target.xMax > remove.xMax)
                {
                    ret = target.CutX(remove.xMax);
                    yield return ret.right.Value;
                    if (ret.left == null)
                    {
                        yield break;
                    }
                    target = ret.left.Value;
                }
            }
            
            {
                RectExtensions.CutYResult ret;
                
                if (target.yMin < remove.yMin)
                {
                    ret = target.CutY(remove.yMin);
                    yield return ret.bottom.Value;
                    if (ret.top == null)
                    {
                        yield break;
                    }
                    target = ret.top.Value;
                }
                
                if (target.yMax > remove.yMax)
                {
                    ret = target.CutY(remove.yMax);
                    yield return ret.top.Value;
                    if (ret.bottom == null)
                    {
                        yield break;
                    }
                    target = ret.bottom.Value;
                }
            }
        }
        
        #region Structures
        // Shows the point in rect at 'i'.
        public struct Point
        {
            /// <summary>
            /// Index into Rects, valid only until the list is rebuilt.
            /// </summary>
            public int i;
            /// <summary>
            /// Position normalized to the rect at i, 0 to 1 on each axis, as produced by
            /// Rect.PointToNormalized.
            /// </summary>
            public Vector2 p;
            
            public Point(int i, Vector2 p)
            {
                this.i = i;
                this.p = p;
            }
        }
        #endregion
    }
}
