/*
 * Describes an axis-aligned integer rectangle held as a minimum corner plus a size, from which
 * every edge and corner property is derived. Overlap, intersection, union, cutting along a line
 * and adjacency all work on these edges, and most of them build their results through MinMaxRect.
 * A rectangle with zero or negative width or height counts as invalid and never overlaps anything.
 */
using GeServerAgent.Utility;

namespace Gemini
{
    public struct IntRect {

    #region 静的

        public static readonly IntRect zero = new IntRect(0, 0, 0, 0);

    #endregion

    #region public関数

        public struct CutXResult {
            public IntRect? left;
            public IntRect? right;
            public CutXResult(IntRect? left,IntRect? right) {
                this.left = left;
                this.right = right;
            }
        }

        public struct CutYResult {
            public IntRect? bottom;
            public IntRect? top;
            public CutYResult(IntRect? bottom,IntRect? top) {
                this.bottom = bottom;
                this.top = top;
            }
        }

    #endregion

    #region properties

        public Int2 size;
        public Int2 position;

        public int x       { get => position.x; set => position.x = value; }
        public int y       { get => position.y; set =>position.y = value; }
        public int width   { get => size.x; set => size.x = value; }
        public int height  { get => size.y; set => size.y = value; }

        /// <summary>
        /// The width is recomputed from the old right edge before the position moves, so xMax stays
        /// fixed; e.g. x=2, width=5 (xMax 7) then xMin=4 gives width 3. Swapping the two statements
        /// would measure from the new position and lose the old edge.
        /// </summary>
        public int xMin    { get => position.x; set { size.x = xMax - value; position.x = value; } }
        /// <summary>
        /// Only the width changes; a value left of xMin gives a negative width, which makes the
        /// rectangle invalid.
        /// </summary>
        public int xMax    { get => position.x + size.x; set => size.x = value - xMin; }
        public int yMin    { get => position.y; set { size.y = yMax - value; position.y = value; } }
        public int yMax    { get => position.y + size.y; set => size.y = value - yMin; }

        /// <summary>
        /// Goes through the xMin and yMin setters, so the minimum corner moves while max stays
        /// where it was.
        /// </summary>
        public Int2 min     { get => position; set { xMin = value.x; yMin = value.y; }    }
        public Int2 max     { get => position + size; set { xMax = value.x; yMax = value.y; }     }

        public bool  IsValid => width > 0 && height > 0;

    #endregion

    #region construction / conversion

        public IntRect(Int2 position,Int2 size) {
            this.position = position;
            this.size = size;
        }

        public IntRect(int x,int y,int width,int height) : this(new Int2(x, y), new Int2(width, height)) { }

    #endregion

    #region contains / union & intersect

        /// <summary>
        /// Edges are half-open here: ranges that only touch, such as x 0..2 and 2..4, do not
        /// overlap.
        /// </summary>
        public bool Overlaps(IntRect r) {
            if(!IsValid || !r.IsValid)
                return false;

            if(xMax <= r.xMin || r.xMax <= xMin || yMax <= r.yMin || r.yMax <= yMin)
                return false;

            return true;
        }

        /// <summary>
        /// Unlike Overlaps, both edges are inclusive, so a point lying on xMax or yMax counts as
        /// inside.
        /// </summary>
        public bool Contains(int x,int y) => xMin <= x && x <= xMax && yMin <= y && y <= yMax;
        public bool Contains(Int2 p) => Contains(p.x, p.y);
        /// <summary>
        /// Tests only the two extreme corners, which is enough when both rectangles have
        /// non-negative size.
        /// </summary>
        public bool Contains(IntRect r) => Contains(r.min) && Contains(r.max);

        public static IntRect MinMaxRect(Int2 min,Int2 max) => MinMaxRect(min.x, min.y, max.x, max.y);
        public static IntRect MinMaxRect(int xMin,int yMin,int xMax,int yMax) => new IntRect(xMin, yMin, xMax - xMin, yMax - yMin);

        public int Area() => width * height;
        /// <summary>
        /// Touching or invalid pairs give null rather than an empty rectangle; otherwise e.g.
        /// (0,0,4,4) and (2,1,4,4) give MinMaxRect(2,1,4,4), i.e. position (2,1) and size (2,3).
        /// </summary>
        public IntRect? Intersects(IntRect r) {
            if(!Overlaps(r))
                return null;

            return MinMaxRect(
                System.Math.Max(xMin, r.xMin),
                System.Math.Max(yMin, r.yMin),
                System.Math.Min(xMax, r.xMax),
                System.Math.Min(yMax, r.yMax)
            );
        }

        /// <summary>
        /// Returns the bounding box of both rectangles, including any empty space between them;
        /// invalid inputs are not skipped.
        /// </summary>
        public IntRect Unites(IntRect r) =>
            MinMaxRect(
                System.Math.Min(xMin, r.xMin),
                System.Math.Min(yMin, r.yMin),
                System.Math.Max(xMax, r.xMax),
                System.Math.Max(yMax, r.yMax)
            );

    #endregion

    #region cut / split

        /// <summary>
        /// A line at or beyond an edge puts the whole rectangle on one side and null on the other;
        /// e.g. x 0..10 cut at 4 gives 0..4 on the left and 4..10 on the right.
        /// </summary>
        public CutXResult CutX(int x) {
            if(xMax <= x) {
                return new CutXResult(this, null);
            } else if(xMin >= x) {
                return new CutXResult(null, this);
            }else{
                return new CutXResult(
                    MinMaxRect(xMin, yMin, x, yMax),
                    MinMaxRect(x, yMin, xMax, yMax)
                );
            }
        }

        /// <summary>
        /// Same rule as CutX along y: the part below the line goes in bottom and the part above in
        /// top.
        /// </summary>
        public CutYResult CutY(int y) {
            if(yMax <= y) {
                return new CutYResult(this, null);
            } else if(yMin >= y) {
                return new CutYResult(null, this);
            }else{
                return new CutYResult(
                    MinMaxRect(xMin, yMin, xMax, y),
                    MinMaxRect(xMin, y, xMax, yMax)
                );
            }
        }

    #endregion

    #region connection

        // 返り値 0:連続していない 1:左 2:右 3:上 4:下
        public int IsAdjacent(IntRect r) {
            // Edges are tested in order and the first equal edge decides: once one matches, a
            // failing span check returns 0 without trying the others. The span test uses >=, so
            // rectangles meeting only at a corner still count as adjacent.
            if(r.xMax == xMin) {
                return yMax >= r.yMin && r.yMax >= yMin ? 1 : 0;
            } else if(xMax == r.xMin) {
                return yMax >= r.yMin && r.yMax >= yMin ? 2 : 0;
            } else if(r.yMax == yMin) {
                return xMax >= r.xMin && r.xMax >= xMin ? 3 : 0;
            } else if(yMax == r.yMin) {
                return xMax >= r.xMin && r.xMax >= xMin ? 4 : 0;
            }
            return 0;
        }

        /// <summary>
        /// Two rectangles sharing only an edge fail Overlaps but pass IsAdjacent, so they count as
        /// connected.
        /// </summary>
        public bool IsConnected(IntRect r) => Overlaps(r) || IsAdjacent(r) != 0;

    #endregion

        public override string ToString() => "[" + position.ToString() + " : " + size.ToString() + "]";
    }
}
