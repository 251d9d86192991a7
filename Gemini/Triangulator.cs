/*
 * Builds a Delaunay triangulation of 2D points one insertion at a time. An enclosing triangle with
 * vertex indices -1, -2 and -3 becomes root 0. Each added point is located by descending from that
 * root through Children to the leaf holding it, which is split into three, or into two along with
 * its neighbour when the point is on an edge. New triangles are then flipped against their outer
 * neighbours while a circumcircle test fails. Replaced triangles stay in the list as history, and
 * Indices returns only leaves that avoid the enclosing vertices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using UnityEngine;

public class Triangulator
{
    /// <summary>
    /// Vertices hold point indices, negatives naming enclosing corners, in counter-clockwise order,
    /// which OnTriangle and Legalize rely on. Adjacent[k] is the neighbour across the edge opposite
    /// Vertices[k], or -1, and Children fill from slot 0 once the triangle is replaced.
    /// </summary>
    private class Triangle
    {
        
        public int Index { get; set; }
        public int[] Vertices { get; set; }
        public int[] Children { get; set; }
        public int[] Adjacent { get; set; }

        public Triangle(int index, int vertex0, int vertex1, int vertex2)
        {
            Index = index;
            Vertices = new int[3] { vertex0, vertex1, vertex2 };
            Children = new int[3] { -1, -1, -1 };
            Adjacent = new int[3] { -1, -1, -1 };
        }

        // 指定した頂点があるか？
        public bool Has(int vertex)
        {
            return (Vertices[0] == vertex || Vertices[1] == vertex || Vertices[2] == vertex);
        }

        // 指定した頂点の位置。見つからなければ-1
        public int Find(int vertex)
        {
            if (Vertices[0] == vertex) return 0;
            if (Vertices[1] == vertex) return 1;
            if (Vertices[2] == vertex) return 2;

            return -1;
        }

        // 指定した2つの頂点を除いた残りの1つを返す
        public int Opposite(int vertex0, int vertex1)
        {
            // Returns a slot, not a vertex, and assumes both arguments are in the triangle: for
            // Vertices (7, 3, 9) and arguments (9, 7) it returns 1.
            if (Vertices[0] == vertex0 || Vertices[0] == vertex1)
            {
                if (Vertices[1] == vertex0 || Vertices[1] == vertex1) return 2;
                return 1;
            }
            return 0;
        }

        public bool HasChild
        {
            get { return (Children[0] >= 0); }
        }

        public int this[int i]
        {
            get { return (Vertices[i]); }
            set { Vertices[i] = value; }
        }
    }

    private List<Vector2> vertices = new List<Vector2>();
    private List<Triangle> triangles = new List<Triangle>();

    private Vector2 boundCircleCenter;
    private float boundCircleRadius;
    private Vector2[] boundTriangle;

    public float tolerance = 0.00001f;

    public struct TriIndex
    {
        public int i0;
        public int i1;
        public int i2;
        public TriIndex(int i0, int i1, int i2)
        {
            this.i0 = i0;
            this.i1 = i1;
            this.i2 = i2;
        }
    }

    // constractor
    public Triangulator(Vector2 boundCircleCenter, float boundCircleRadius)
    {
        SetBound(boundCircleCenter, boundCircleRadius);
    }

    // 境界を指定した初期化
    private void SetBound(Vector2 boundCircleCenter, float boundCircleRadius)
    {
        this.boundCircleCenter = boundCircleCenter;
        this.boundCircleRadius = boundCircleRadius;

        // The equilateral triangle's incircle is centred on the bound with radius r, one unit
        // larger, so accepted points lie strictly inside; for radius 4, r is 5 and the corners are
        // 10 from the centre.
        float r = boundCircleRadius + 1;
        float sqrt3 = Mathf.Sqrt(3);
        boundTriangle = new Vector2[3]
        {
            boundCircleCenter + new Vector2(-sqrt3 * r, -r),
            boundCircleCenter + new Vector2(sqrt3 * r, -r),
            boundCircleCenter + new Vector2(0, 2 * r)
        };

        // Becomes triangle 0, where every search starts; the corners run counter-clockwise as
        // OnTriangle requires.
        MakeTriangle(-1, -2, -3);
    }


    // 頂点のリスト
    public ReadOnlyCollection<Vector2> Vertices
    {
        get { return (vertices.AsReadOnly()); }
    }

    // インデックスのリスト
    public IEnumerable<TriIndex> Indices
    {
        get
        {
            // Skips replaced triangles and any using an enclosing corner; it is re-evaluated on
            // each enumeration.
            return triangles
                .Where(t => (!t.HasChild && t[0] >= 0 && t[1] >= 0 && t[2] >= 0))
                .Select(t => new TriIndex(t[0], t[1], t[2]));
        }
    }

    // マージ
    // ※追加後はIndicesプロパティを使わないと正しい結果が得られない
    public bool Add(Vector2 vertex)
    {
        if (Vector2.Distance(vertex, boundCircleCenter) > boundCircleRadius)
        {
            // 境界の外なので無視
            return false;
        }

        // Linear scan with a per-axis tolerance, so each Add grows with the number of stored
        // points.
        foreach (Vector2 v in vertices)
        {
            // 似ている点は除外しておく
            if (Close(v, vertex)) return false;
        }

        // Appended first because SplitForNewVertex takes the last vertex as the one being
        // inserted, and removed again if no leaf accepted it.
        vertices.Add(vertex);
        if (!SplitForNewVertex(0))
        {
            vertices.RemoveAt(vertices.Count - 1);
            return false;
        }

        return true;
    }

    // 指定した点があるトライアングルを分割
    private bool SplitForNewVertex(int triangleIndex)
    {
        int vi = vertices.Count - 1;
        Vector2 vertex = vertices[vi];

        Triangle triangle = triangles[triangleIndex];
        // Cross is edge length times distance from the edge, so OnTriangle rejects points closer to
        // an edge than tolerance divided by that length; points that OnEdge finds on an edge are
        // still accepted.
        if (!OnTriangle(GetVertex(triangle[0]), GetVertex(triangle[1]), GetVertex(triangle[2]), vertex)
            && !OnEdge(GetVertex(triangle[0]), GetVertex(triangle[1]), vertex)
            && !OnEdge(GetVertex(triangle[1]), GetVertex(triangle[2]), vertex)
            && !OnEdge(GetVertex(triangle[2]), GetVertex(triangle[0]), vertex))
        {
            return false; // 三角形に含まれない
        }

        // When the point lies on an edge shared by two children, the first child in slot order
        // takes it.
        if (triangle.HasChild)
        {
            foreach (int child in triangle.Children)
            {
                if (child < 0) break;
                if (SplitForNewVertex(child)) return true;
            }
            return false;
        }

        for (int i = 0; i < 3; i++)
        {
            int ci0 = i;
            int ci1 = (i + 1) % 3;
            int ci2 = (i + 2) % 3;

            // 点が辺上にあったら、辺で分割する
            if (OnEdge(GetVertex(triangle[ci0]), GetVertex(triangle[ci1]), vertex))
            {
                // Edge ci0–ci1 lies opposite ci2, so this is the triangle on its far side.
                int ti0 = triangle.Adjacent[ci2];

                // Both halves put the new vertex in slot 0, making Adjacent[0] the outer edge
                // Legalize checks; t0 and t1 share edge vi–ci2.
                Triangle t0 = MakeTriangle(vi, triangle[ci2], triangle[ci0]);
                Triangle t1 = MakeTriangle(vi, triangle[ci1], triangle[ci2]);

                triangle.Children[0] = t0.Index;
                triangle.Children[1] = t1.Index;

                t0.Adjacent[2] = t1.Index;
                t1.Adjacent[1] = t0.Index;

                // SetAdjacent also points the outer neighbour at the child instead of the parent,
                // keeping leaf adjacency among leaves.
                SetAdjacent(t0.Index, triangle.Adjacent[ci1]);
                SetAdjacent(t1.Index, triangle.Adjacent[ci0]);

                // The far triangle also contains the point, so it is split in two the same way; an
                // outer edge of the enclosing triangle has none.
                if (ti0 >= 0)
                {
                    Triangle tri0 = triangles[ti0];
                    int tri0p0 = tri0.Find(triangle[ci0]);
                    int tri0p1 = tri0.Find(triangle[ci1]);
                    int tri0p2 = tri0.Opposite(tri0[tri0p0], tri0[tri0p1]);

                    Triangle tri0t0 = MakeTriangle(vi, tri0[tri0p0], tri0[tri0p2]);
                    Triangle tri0t1 = MakeTriangle(vi, tri0[tri0p2], tri0[tri0p1]);
                    tri0.Children[0] = tri0t0.Index;
                    tri0.Children[1] = tri0t1.Index;

                    tri0t0.Adjacent[1] = tri0t1.Index;
                    tri0t1.Adjacent[2] = tri0t0.Index;

                    SetAdjacent(tri0t0.Index, tri0.Adjacent[tri0p1]);
                    SetAdjacent(tri0t1.Index, tri0.Adjacent[tri0p0]);

                    SetAdjacent(t0.Index, tri0t0.Index);
                    SetAdjacent(t1.Index, tri0t1.Index);

                    Legalize(tri0t0);
                    Legalize(tri0t1);
                }

                Legalize(t0);
                Legalize(t1);

                return true;
            }
        }
        // 分割しなくてよい
        {
            // Interior point: for parent (a, b, c) the children are (v, a, b), (v, b, c), (v, c,
            // a), whose outer edges lie opposite c, a and b, hence Adjacent[2], [0], [1].
            Triangle t0 = MakeTriangle(vi, triangle[0], triangle[1]);
            Triangle t1 = MakeTriangle(vi, triangle[1], triangle[2]);
            Triangle t2 = MakeTriangle(vi, triangle[2], triangle[0]);

            triangle.Children[0] = t0.Index;
            triangle.Children[1] = t1.Index;
            triangle.Children[2] = t2.Index;

            SetAdjacent(t0.Index, triangle.Adjacent[2]);
            SetAdjacent(t1.Index, triangle.Adjacent[0]);
            SetAdjacent(t2.Index, triangle.Adjacent[1]);

            t0.Adjacent[1] = t1.Index;
            t0.Adjacent[2] = t2.Index;

            t1.Adjacent[1] = t2.Index;
            t1.Adjacent[2] = t0.Index;

            t2.Adjacent[1] = t0.Index;
            t2.Adjacent[2] = t1.Index;

            Legalize(t0);
            Legalize(t1);
            Legalize(t2);

            return true;
        }
    }

    // 三角形を作成
    // - トライアングルリストに直接登録されるので他の場所でTriangle型のインスタンスは作成されない
    private Triangle MakeTriangle(int i0, int i1, int i2)
    {
        // Index equals the list position and nothing is ever removed, so indices stay valid for
        // the whole history.
        Triangle t = new Triangle(triangles.Count, i0, i1, i2);
        triangles.Add(t);
        return (t);
    }

    // 三角形の隣接を登録
    // - どちらの三角形にお互いを登録
    // - 辺が重なる観点でチェック
    private void SetAdjacent(int triangleIndex0, int triangleIndex1)
    {
        if (triangleIndex0 < 0 || triangleIndex1 < 0) return;

        Triangle triangle0 = triangles[triangleIndex0];
        Triangle triangle1 = triangles[triangleIndex1];

        // Each slot is the vertex the other triangle lacks, i.e. the one opposite the shared edge:
        // for (4, 7, 9) and (9, 7, 2), p0 is 0 and p1 is 2.
        int p0 = !triangle1.Has(triangle0[0]) ? 0 : !triangle1.Has(triangle0[1]) ? 1 : 2;
        int p1 = !triangle0.Has(triangle1[0]) ? 0 : !triangle0.Has(triangle1[1]) ? 1 : 2;

        triangle0.Adjacent[p0] = triangle1.Index;
        triangle1.Adjacent[p1] = triangle0.Index;
    }

    // 点を Triangulator が使う表現に変換
    private Vector2 GetVertex(int i)
    {
        if (i < 0) return boundTriangle[-1 - i];
        return vertices[i];
    }

    // おおよそ等しいならtrue
    private bool Close(Vector2 a, Vector2 b)
    {
        return (Mathf.Abs(a.x - b.x) <= tolerance && Mathf.Abs(a.y - b.y) <= tolerance);
    }

    // ベクトルの外積
    private float Cross(Vector2 a, Vector2 b)
    {
        return a.x * b.y - a.y * b.x;
    }

    // 点が辺上にあるか
    private bool OnEdge(Vector2 lineBeg, Vector2 lineEnd, Vector2 p)
    {
        // 線分自体の距離
        float m = Vector2.Distance(lineBeg, lineEnd);
        // Otherwise the point must project inside the segment, ends included, and lie within
        // tolerance of it: for (0,0) to (4,0), the point (2, 0.000005) projects to 2 and is
        // 0.000005 away, which passes the default tolerance.
        if (m == 0) return false; // Begが辺上にないので

        // 線分と同じ向きの単位ベクトル
        Vector2 v = (lineEnd - lineBeg) / m;

        // Begから点へ伸びるベクトルを線分に射影
        // 射影ベクトルの長さの正負を反転させれば向き違いでも使える
        float b = Vector2.Dot(p - lineBeg, v);

        // 射影した結果はみ出しているなら×
        if (b < 0 || m < b) return false;

        // 直線と点列から成る線分との距離を求める
        return (Vector2.Distance(p, lineBeg + v * b) <= tolerance);
    }

    // 点が三角形内にあるか
    // 辺上や三角形外にあればfalse
    private bool OnTriangle(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p)
    {
        // Each test needs the point left of a directed edge by more than tolerance, so only
        // counter-clockwise triangles can accept a point.
        if (Cross(p1 - p0, p - p0) <= tolerance) return false;
        if (Cross(p2 - p1, p - p1) <= tolerance) return false;
        if (Cross(p0 - p2, p - p2) <= tolerance) return false;
        return true;
    }

    // ３点を通る円の中心を算出
    //（3点は一直線上にないこと）
    private Vector2 GetCircumcenter(Vector2 p0, Vector2 p1, Vector2 p2)
    {
        // Solves 2c·e0 = a and 2c·e1 = b by Cramer's rule: for (0,0), (2,0), (0,2) the cross
        // product is 4, a and b are -4, and the centre is (1,1).
        float x0 = p0.x * p0.x;
        float y0 = p0.y * p0.y;
        float x1 = p1.x * p1.x;
        float y1 = p1.y * p1.y;
        float x2 = p2.x * p2.x;
        float y2 = p2.y * p2.y;

        Vector2 e0 = p0 - p1;
        Vector2 e1 = p0 - p2;

        float d = 1 / (2 * Cross(e0, e1));

        float a = x0 + y0 - x1 - y1;
        float b = x0 + y0 - x2 - y2;

        float cx = d * (a * e1.y - b * e0.y);
        float cy = d * (b * e0.x - a * e1.x);

        return new Vector2(cx, cy);
    }

    // 退化しているならtrue
    // 多角形の各頂点を直列に囲んでいるベクトルが直線的に並んでいる場合は×
    private bool IsDegenerate(Vector2 a, Vector2 b, Vector2 c)
    {
        return Mathf.Abs(Cross(b - a, c - a)) <= tolerance;
    }

    // 多角形の頂点が反時計回りに並んでいて凸ならtrue
    private bool IsCCW(params Vector2[] vs)
    {
        for (int i = 0; i < vs.Length; i++)
        {
            Vector2 p0 = vs[i];
            Vector2 p1 = vs[(i + 1) % vs.Length];
            Vector2 p2 = vs[(i + 2) % vs.Length];
            if (Cross(p1 - p0, p2 - p1) <= tolerance) return false;
        }
        return true;
    }

    // 四角形が凸型ならtrue
    private bool IsConvex(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
    {
        Vector2 a = p1 - p0;
        Vector2 b = p2 - p1;
        Vector2 c = p3 - p2;
        Vector2 d = p0 - p3;

        // Every corner must turn counter-clockwise by more than tolerance, so a reflex or flat
        // corner gives false.
        if (Cross(a, b) <= tolerance) return false;
        if (Cross(b, c) <= tolerance) return false;
        if (Cross(c, d) <= tolerance) return false;
        if (Cross(d, a) <= tolerance) return false;

        return true;
    }
    
    // 呼び出しは一度だけ(Legalizeから呼び出しているので無限ループしない)
    private bool IsLegal(int i0, int i1, int i2, int i3)
    {
        Vector2 p0 = GetVertex(i0);
        Vector2 p1 = GetVertex(i1);
        Vector2 p2 = GetVertex(i2);
        Vector2 p3 = GetVertex(i3);

        // 分割後のトライアングルが無効？
        if (!IsConvex(p0, p1, p3, p2)) return true;
        // p0, p1, p3, p2 walk the quadrilateral counter-clockwise; a non-convex one cannot be
        // flipped and a flat triangle has no circumcircle, so both stay.
        if (IsDegenerate(p0, p1, p2)) return true;

        // 最小角が最大になるような設定をしておく
        Vector2 cc = GetCircumcenter(p0, p1, p2);
        // Legal only when p3 lies strictly outside the circumcircle of the first triangle; equal
        // distances lead to a flip.
        return (Vector2.Distance(cc, p0) < Vector2.Distance(cc, p3));
    }

    // 指定したトライアングルについて、
    // 隣接トライアングルと共に最適分割する
    private void Legalize(Triangle triangle)
    {
        // Only edge 0 is checked: every triangle passed in has the inserted vertex in slot 0, so
        // that edge faces away from it.
        if (triangle.Adjacent[0] < 0) return;
        Triangle triangle2 = triangles[triangle.Adjacent[0]];

        int vi2 = triangle2.Opposite(triangle[1], triangle[2]);

        // 4頂点の配置から最小角が最大になるように分割
        int[] p = new int[4] { triangle[0], triangle[1], triangle[2], triangle2[vi2] };
        if (IsLegal(p[0], p[1], p[2], p[3])) return;

        // The shared edge p1–p2 becomes p0–p3; both old triangles get the same two children, so
        // descent through either reaches them.
        Triangle newTriangle0 = MakeTriangle(p[0], p[1], p[3]);
        Triangle newTriangle1 = MakeTriangle(p[0], p[3], p[2]);

        triangle.Children[0] = triangle2.Children[0] = newTriangle0.Index;
        triangle.Children[1] = triangle2.Children[1] = newTriangle1.Index;

        newTriangle0.Adjacent[1] = newTriangle1.Index;
        newTriangle1.Adjacent[2] = newTriangle0.Index;

        if (triangle.Adjacent[2] >= 0)
        {
            SetAdjacent(newTriangle0.Index, triangle.Adjacent[2]);
        }

        // With triangle2 counter-clockwise and p3 at slot vi2, slot vi2+1 holds p2 and vi2+2 holds
        // p1, so these neighbours lie across p1–p3 and p3–p2.
        if (triangle2.Adjacent[(vi2 + 1) % 3] >= 0)
        {
            SetAdjacent(newTriangle0.Index, triangle2.Adjacent[(vi2 + 1) % 3]);
        }

        if (triangle.Adjacent[1] >= 0)
        {
            SetAdjacent(newTriangle1.Index, triangle.Adjacent[1]);
        }

        if (triangle2.Adjacent[(vi2 + 2) % 3] >= 0)
        {
            SetAdjacent(newTriangle1.Index, triangle2.Adjacent[(vi2 + 2) % 3]);
        }

        // Both new triangles keep p0 in slot 0, so the recursion checks the two edges just
        // exposed.
        Legalize(newTriangle0);
        Legalize(newTriangle1);
    }
}
