/*
 * Runtime unit tests for the Gemini utility library. They cover sorted-list helpers, an indexed
 * list, a set, two tree types, curve and easing math, Unity component extension methods, 2D
 * geometry, key curves, and math and random helpers. Each public method is a standalone test. The
 * void ones assert synchronously; the IEnumerator ones are coroutines that yield each animation
 * and then check the component's final state. Every coroutine test makes a TimeNode under
 * TimeNode.Root named after itself, passes it to each animation, and at the end removes it by that
 * name and destroys its GameObject. SerializableTreeTest repeats every random operation on the
 * pointer-based TestTreeNode tree and compares the two trees.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RuntimeUnitTestToolkit;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Geom;

namespace Gemini
{
    /// <summary>
    /// Holds no fields, so tests share no state; each test builds its own data, and the
    /// TestEasingCurve, TestKeyCurveIntp and TestKeyCurveExtp helpers hold assertions reused by
    /// several calls.
    /// </summary>
    public class UtilityTest {
        /// <summary>
        /// Checks that the lower-bound search returns a valid insertion point for each item and
        /// that inserting there keeps the list sorted. It then checks Fill and both overloads of
        /// Diff.
        /// </summary>
        public void AlgoUtilTest() {
            int[] source0 = {1, 3, 0, 5, 2, 2, 1, 4, 3, 6, 0, 6, 5, 3, 2, 1, 2, 0, 3, 5};
            var target0 = new List<int>();
            foreach (var item in source0) {
                // The (x, y) => x < y comparator makes this a lower bound under ascending order;
                // e.g. with target [0, 1, 3] and item 2 the index is 2, and the else branch checks
                // target[1] = 1 <= 2 <= target[2] = 3.
                int index = target0.FindLowerBound(item, (x,y) => ( x < y));
                // An empty list can only yield index 0; the later branches cover an item that
                // belongs before every element, after every element, or between two neighbours.
                if (target0.Count == 0) {
                    index.Is(0);
                } else if (index == 0) {
                    Assert.IsTrue(target0.First() >= item);
                } else if (index >= target0.Count) {
                    Assert.IsTrue(target0.Last() <= item);
                } else {
                    Assert.IsTrue(item >= target0[index - 1]);
                    Assert.IsTrue(item <= target0[index]);
                }
                // Inserting with the same comparator as the search keeps target0 ascending after
                // every step, which is what the final sequence comparison relies on.
                target0.InsertAtLowerBound(item, (x,y) => ( x < y));
            }
            // Array.Sort reorders source0 in place, so this must come after the insertion loop,
            // which needs the original unsorted order to exercise all insert positions.
            Array.Sort(source0);
            Assert.IsTrue(target0.SequenceEqual(source0));
            // A fresh int array starts at zeros, so every one of the 32 slots reading 12345 below
            // shows Fill wrote the whole array.
            var source1 = new int[32];
            source1.Fill(12345);
            foreach (var item in source1) {
                item.Is(12345);
            }

            {
                int[] source_1 = {1, 2, 3, 4, 5};
                int[] source_2 = {3, 4, 5, 6, 7};
                int[] target_1 = {1, 2};
                int[] target_2 = {6, 7};
                // Diff keeps the receiver's elements that are absent from the argument, in
                // receiver order: {1,2,3,4,5} minus {3,4,5,6,7} gives {1,2}.
                Assert.IsTrue(source_1.Diff(source_2).SequenceEqual(target_1));
                // Same check with an explicit equality delegate and the operands swapped:
                // {3,4,5,6,7} minus {1,2,3,4,5} gives {6,7}.
                Assert.IsTrue(source_2.Diff(source_1, (int x, int y) => x == y).SequenceEqual(target_2));
            }
        }

        /// <summary>
        /// Enumeration yields entries carrying Value and Index; after each kind of removal the test
        /// checks that list[it.Index] still finds the same value. Element order after the Unstable
        /// variants is not checked.
        /// </summary>
        public void IndexedListTest() {
            var list = new IndexedList<int>();
            // Values 0..999 at first sit at the index equal to themselves, so RemoveAt(123)
            // removes the value 123.
            list.AddRange(Enumerable.Range(0, 1000));
            list.Count.Is(1000);

            foreach (var it in list) {
                it.Value.Is(list[it.Index].Value);
            }

            list.RemoveAt(123);
            // After the previous removal, index 456 holds the value 457.
            list.RemoveAtUnstable(456);
            // Removes every remaining multiple of 12, including 0; the loop then checks that no
            // survivor is divisible by 12 and that each Index is still correct.
            list.RemoveAll((v) => (v % 12 == 0));
            foreach (var it in list) {
                (it.Value % 12).IsNot(0);
                it.Value.Is(list[it.Index].Value);
            }
            // The Unstable bulk removal gets the same two checks, with multiples of 9 removed.
            list.RemoveAllUnstable((v) => (v % 9 == 0));
            foreach (var it in list) {
                (it.Value % 9).IsNot(0);
                it.Value.Is(list[it.Index].Value);
            }
        }

        /// <summary>
        /// Six adds of three distinct strings must leave three entries. Values is read back as BBB,
        /// CCC, DDD although the first adds were DDD, CCC, BBB, so the test expects Values kept in
        /// ascending order, not insertion order.
        /// </summary>
        public void SerializableSetTest() {
            var set = new SerializableSet<string>();
            set.Add("DDD");
            set.Add("CCC");
            set.Add("BBB");
            set.Add("DDD");
            set.Add("BBB");
            set.Add("CCC");
            set.Has("AAA").IsFalse();
            set.Has("BBB").IsTrue();
            set.Has("CCC").IsTrue();
            set.Has("DDD").IsTrue();
            set.Values.Count.Is(3);
            set.Values[0].Is("BBB");
            set.Values[1].Is("CCC");
            set.Values[2].Is("DDD");
            // After Remove, Has must report false for the removed string.
            set.Remove("CCC");
            set.Has("CCC").IsFalse();
        }

#region SerializableTreeTest
        /// <summary>
        /// Pointer-based tree node used as the reference model. index records its creation
        /// position, and value holds the payload that the serialized tree must reproduce.
        /// </summary>
        class TestTreeNode : TreeNode<TestTreeNode> {
            public int index;
            public int value;
            public TestTreeNode(int index, int value) {
                this.index = index;
                this.value = value;
            }
        }

        /// <summary>
        /// Builds the same 1280 values in an index-based SerializableTree and in a list of
        /// TestTreeNode objects. It applies identical random attaches and removals to both, then
        /// checks that indices stay dense, that root status matches, and that depth-first and
        /// breadth-first traversals visit the same values in the same order.
        /// </summary>
        public void SerializableTreeTest() {
            const int N = 1280;

            var testTree = new SerializableTree<int>();
            var testNodes = new List<TestTreeNode>(N);

            for (int i = 0; i < N; i++) {
                // Values start at 1000 so a value can never be mistaken for an index in the
                // comparisons below.
                int x = 1000 + i;
                testNodes.Add(new TestTreeNode(i, x));
                var n = testTree.Add(x);
                // 挿入順でインデックスが設定される
                n.Index.Is(i);
                // 挿入した値がツリー上で取り出せる
                testTree.GetValue(n).Is(x);
                // 挿入直後、ルートであり子は無し
                n.Parent.Is(-1);
                n.Children.Count().Is(0);
            }

            // 100000 random attach attempts drive both trees into deep and wide shapes.
            const int MutNum = 100000;
            for (int r = 0; r < MutNum; r++) {
                // Random.Range with int bounds excludes the maximum, so from lies in [1, Count-1].
                // Node 0 is never attached under another node, and it stays a root that later
                // collects the leftover roots.
                int from = UnityEngine.Random.Range(1, testNodes.Count);
                int to = UnityEngine.Random.Range(0, testNodes.Count);
                // Either structure may refuse an attach. The test only requires both to give the
                // same answer, and when the attach is accepted the serialized node's Parent must
                // be the target index.
                bool tsResult = testNodes[to].PushBack(testNodes[from]);
                bool scResult = testTree.Attach(to, from);
                tsResult.Is(scResult);
                if (scResult) {
                    testTree[from].Parent.Is(to);
                }
            }

            // 一部の要素を切り離して参照を外す
            // こうしないとルートノードからアクセス出来ると勝手に子がKeepAliveしてしまう
            for (int i = 0; i < 100; i++) {
                // n starts at 1 so node 0 is never removed. Removing position n from both the list
                // and the tree keeps testNodes[i] paired with testTree[i]; the index and root
                // checks later depend on that pairing.
                int n = UnityEngine.Random.Range(1, testNodes.Count);
                testNodes.Count.Is(testTree.Count);
                Assert.IsTrue(n < testTree.Count);
                testNodes[n].Clear();
                testNodes.RemoveAt(n);
                testTree.Remove(n);
            }

            // 一部の部分木を切り離して参照を外す
            for (int i = 0; i < 5; i++) {
                // A random non-root node is cut from its parent; its whole subtree is then dropped
                // from both sides.
                int n = UnityEngine.Random.Range(1, testNodes.Count);
                var parent = testNodes[n];
                parent.Detach();
                // Every node enumerated from parent is removed from testNodes, and RemoveTree(n)
                // must remove the same nodes from testTree so the two lists stay aligned.
                foreach (var node in parent) {
                    testNodes.Remove(node);
                }
                testTree.RemoveTree(n);
            }

            // Index of every remaining serialized node must equal its list position, so the
            // removals must have renumbered the nodes after each removed one.
            for (int i = 0; i < testTree.Count; i++) {
                // 操作にかかわらずリストは index でアクセスできる
                testTree[i].Index.Is(i);
            }
            
            // Starts at 1 because node 0 is the designated root. Any other node left as a root is
            // attached under node 0 on both sides, so the traversal comparison below sees one
            // tree.
            for (int i = 1; i < testNodes.Count; i++) {
                // 操作にかかわらずルートの状態が同じになる
                Assert.IsTrue(testNodes[i].IsRoot == !testTree[i].HasParent);
                if (testNodes[i].IsRoot) {
                    // 使ってない余剰のポインタを根にツリーを再構築
                    testNodes[0].PushBack(testNodes[i]);
                    testTree.Attach(0, i);
                }
            }

            // For each node i, traversal counts are compared first, so the paired while loops,
            // which stop at the shorter enumerator, do not hide a length mismatch.
            for (int i = 0; i < testNodes.Count; i++) {
                // 親ノードに対する深さ優先探索の列挙結果が同じ
                testTree.Tree(i).Count().Is(testNodes[i].Tree.Count());
                // Tree(i) yields node indices, so GetValue converts each one to its value before
                // it is compared with the reference node's value.
                var e0 = testTree.Tree(i).GetEnumerator();
                var e1 = testNodes[i].Tree.GetEnumerator();
                while (e0.MoveNext() && e1.MoveNext()) {
                    testTree.GetValue(e0.Current).Is(e1.Current.value);
                }
                // 親ノードに対する幅優先探索の列挙結果が同じ
                testTree.BfsTree(i).Count().Is(testNodes[i].BfsTree.Count());
                var e2 = testTree.BfsTree(i).GetEnumerator();
                var e3 = testNodes[i].BfsTree.GetEnumerator();
                while (e2.MoveNext() && e3.MoveNext()) {
                    testTree.GetValue(e2.Current).Is(e3.Current.value);
                }
            }
        }
#endregion

#region Tools

        /// <summary>
        /// Checks curve builders, the numeric derivative CalcVelocity, the interpolants Line, Cubic
        /// and Bezier, and easing, bias and gain functions, mostly by their values at s = 0 and 1
        /// and their slopes there.
        /// </summary>
        public void CurveUtilTest() {
            // 曲線オブジェクトのテスト
            AssertExtensions.IsApproximately(CurveUtil.MakeCurveVec2((float s) => s, (float s) => 2f * s).Invoke(0.1f), new Vector2(0.1f, 0.2f), 0.00001f);
            // MakeCurveVec* and MakeCurveColor combine one float curve per component; with
            // components s, 2s, 3s, 4s the value at 0.1 is (0.1, 0.2, 0.3, 0.4).
            AssertExtensions.IsApproximately(CurveUtil.MakeCurveVec3((float s) => s, (float s) => 2f * s, (float s) => 3f * s).Invoke(0.1f), new Vector3(0.1f, 0.2f, 0.3f), 0.00001f);
            AssertExtensions.IsApproximately(CurveUtil.MakeCurveColor((float s) => s, (float s) => 2f * s, (float s) => 3f * s, (float s) => 4f * s).Invoke(0.1f), new Color(0.1f, 0.2f, 0.3f, 0.4f), 0.00001f);

            // dt is only the tolerance for comparing numeric slopes. The differentiation step is
            // the third CalcVelocity argument, 0.00001f.
            float dt = 0.02f;

            // 速度計算のテスト
            AssertExtensions.IsApproximately(CurveUtil.CalcVelocity((float s) => 2f * s * s, 1f, 0.00001f), 4f, dt);
            // CalcVelocity approximates the derivative at the given parameter; for (1,2)·s² the
            // slope at s = 1 is (2,4), just as 2s² has slope 4 there.
            AssertExtensions.IsApproximately(CurveUtil.CalcVelocity((float s) => new Vector2(1f, 2f) * s * s, 1f, 0.00001f), new Vector2(2f, 4f), dt);
            AssertExtensions.IsApproximately(CurveUtil.CalcVelocity((float s) => new Vector3(1f, 2f, 3f) * s * s, 1f, 0.00001f), new Vector3(2f, 4f, 6f), dt);

            // 直線補間のテスト
            AssertExtensions.Is(CurveUtil.Line(1f, 3f, 0f), 1f);
            // Line(a, b, t) is linear interpolation: 1 + (3 − 1) × 0.5 = 2.
            AssertExtensions.Is(CurveUtil.Line(1f, 3f, 0.5f), 2f);
            AssertExtensions.Is(CurveUtil.Line(1f, 3f, 1f), 3f);
            // MakeLine returns the same interpolation as a reusable delegate; from 3 to 5 the
            // midpoint is 4.
            var line0 = CurveUtil.MakeLine(3f, 5f);
            AssertExtensions.Is(line0(0f), 3f);
            AssertExtensions.Is(line0(0.5f), 4f);
            AssertExtensions.Is(line0(1f), 5f);

            var line1 = CurveUtil.MakeLine(new Vector2(3f, 5f), new Vector2(5f, 7f));
            AssertExtensions.Is(line1(0f), new Vector2(3f, 5f));
            AssertExtensions.Is(line1(0.5f), new Vector2(4f, 6f));
            AssertExtensions.Is(line1(1f), new Vector2(5f, 7f));

            var line2 = CurveUtil.MakeLine(new Vector3(3f, 5f, 7f), new Vector3(5f, 7f, 9f));
            AssertExtensions.Is(line2(0f), new Vector3(3f, 5f, 7f));
            AssertExtensions.Is(line2(0.5f), new Vector3(4f, 6f, 8f));
            AssertExtensions.Is(line2(1f), new Vector3(5f, 7f, 9f));

            // The Color version interpolates all four channels and is tested with values above 1,
            // so no clamping to [0,1] is expected.
            var line3 = CurveUtil.MakeLine(new Color(1f, 2f, 3f, 4f), new Color(3f, 4f, 5f, 6f));
            AssertExtensions.Is(line3(0f), new Color(1f, 2f, 3f, 4f));
            AssertExtensions.Is(line3(0.5f), new Color(2f, 3f, 4f, 5f));
            AssertExtensions.Is(line3(1f), new Color(3f, 4f, 5f, 6f));

            // 3次補間のテスト
            AssertExtensions.Is(CurveUtil.Cubic(1f, 2f, 3f, 4f, 0f), 1f);
            // Together with the slope checks below, these asserts fix Cubic's argument order as
            // start value, end value, start slope, end slope: 1 at s = 0, 2 at s = 1, slope 3 at 0
            // and slope 4 at 1.
            AssertExtensions.Is(CurveUtil.Cubic(1f, 2f, 3f, 4f, 1f), 2f);
            AssertExtensions.IsApproximately(CurveUtil.CalcVelocity((float s) => CurveUtil.Cubic(1f, 2f, 3f, 4f, s), 0f, 0.00001f), 3f, dt);
            AssertExtensions.IsApproximately(CurveUtil.CalcVelocity((float s) => CurveUtil.Cubic(1f, 2f, 3f, 4f, s), 1f, 0.00001f), 4f, dt);

            // MakeCubic takes the same four arguments and must match Cubic: 2 and 3 at the ends,
            // slopes 4 and 5.
            var cubic0 = CurveUtil.MakeCubic(2f, 3f, 4f, 5f);
            AssertExtensions.Is(cubic0(0f), 2f);
            AssertExtensions.Is(cubic0(1f), 3f);
            AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(cubic0, 0f, 0.00001f), 4f, dt);
            AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(cubic0, 1f, 0.00001f), 5f, dt);

            var cubic1 = CurveUtil.MakeCubic(new Vector2(1f, 2f), new Vector2(2f, 3f), new Vector2(3f, 4f), new Vector2(4f, 5f));
            AssertExtensions.Is(cubic1(0f), new Vector2(1f, 2f));
            AssertExtensions.Is(cubic1(1f), new Vector2(2f, 3f));
            AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(cubic1, 0f, 0.00001f), new Vector2(3f, 4f), dt);
            AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(cubic1, 1f, 0.00001f), new Vector2(4f, 5f), dt);

            var cubic2 = CurveUtil.MakeCubic(
                new Vector3(1f, 2f, 3f), new Vector3(2f, 3f, 4f), new Vector3(3f, 4f, 5f), new Vector3(4f, 5f, 6f)
            );
            AssertExtensions.Is(cubic2(0f), new Vector3(1f, 2f, 3f));
            AssertExtensions.Is(cubic2(1f), new Vector3(2f, 3f, 4f));
            AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(cubic2, 0f, 0.00001f), new Vector3(3f, 4f, 5f), dt);
            AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(cubic2, 1f, 0.00001f), new Vector3(4f, 5f, 6f), dt);

            var cubic3 = CurveUtil.MakeCubic(
                new Color(1f, 2f, 3f, 4f), new Color(2f, 3f, 4f, 5f), new Color(3f, 4f, 5f, 6f), new Color(4f, 5f, 6f, 7f)
            );
            AssertExtensions.Is(cubic3(0f), new Color(1f, 2f, 3f, 4f));
            AssertExtensions.Is(cubic3(1f), new Color(2f, 3f, 4f, 5f));

            // ベジェ補間のテスト
            {
                // Bezier takes start, end, then two control points. A cubic Bezier's end slopes
                // are 3(ctrl0 − p0) and 3(p1 − ctrl1); for x that is 3 × (2 − 1) = 3 and 3 × (4 −
                // 3) = 3.
                var p0 = new Vector3(1f, 2f, 3f);
                var p1 = new Vector3(4f, 5f, 6f);
                var ctrl0 = new Vector3(2f, 5f, 4f);
                var ctrl1 = new Vector3(3f, 2f, 4f);
                var v0 = 3f * (ctrl0 - p0);
                var v1 = 3f * (p1 - ctrl1);
                AssertExtensions.Is(CurveUtil.Bezier(p0.x, p1.x, ctrl0.x, ctrl1.x, 0f), p0.x);
                AssertExtensions.Is(CurveUtil.Bezier(p0.x, p1.x, ctrl0.x, ctrl1.x, 1f), p1.x);
                AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(s => CurveUtil.Bezier(p0.x, p1.x, ctrl0.x, ctrl1.x, s), 0f, 0.00001f), v0.x, dt);
                AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(s => CurveUtil.Bezier(p0.x, p1.x, ctrl0.x, ctrl1.x, s), 1f, 0.00001f), v1.x, dt);

                var bezier0 = CurveUtil.MakeBezier(p0.x, p1.x, ctrl0.x, ctrl1.x);
                AssertExtensions.Is(bezier0(0f), p0.x);
                AssertExtensions.Is(bezier0(1f), p1.x);
                AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(bezier0, 0f, 0.00001f), v0.x, dt);
                AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(bezier0, 1f, 0.00001f), v1.x, dt);
                
                // XY drops z, so the 2D curve is checked against the x and y parts of the same
                // points and slopes.
                var bezier1 = CurveUtil.MakeBezier(p0.XY(), p1.XY(), ctrl0.XY(), ctrl1.XY());
                AssertExtensions.Is(bezier1(0f), p0.XY());
                AssertExtensions.Is(bezier1(1f), p1.XY());
                AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(bezier1, 0f, 0.00001f), v0.XY(), dt);
                AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(bezier1, 1f, 0.00001f), v1.XY(), dt);

                var bezier2 = CurveUtil.MakeBezier(p0, p1, ctrl0, ctrl1);
                AssertExtensions.Is(bezier2(0f), p0);
                AssertExtensions.Is(bezier2(1f), p1);
                AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(bezier2, 0f, 0.00001f), v0, dt);
                AssertExtensions.IsApproximately(CurveUtil.CalcVelocity(bezier2, 1f, 0.00001f), v1, dt);
            }

            // For the Color Bezier only the two endpoint values are asserted.
            var bezier3 = CurveUtil.MakeBezier(
                new Color(2f, 3f, 4f, 5f), new Color(3f, 4f, 5f, 6f), new Color(4f, 5f, 6f, 7f), new Color(5f, 6f, 7f, 8f)
            );
            AssertExtensions.Is(bezier3(0f), new Color(2f, 3f, 4f, 5f));
            AssertExtensions.Is(bezier3(1f), new Color(3f, 4f, 5f, 6f));

            // 特殊補間のテスト
            AssertExtensions.Is(CurveUtil.ExpDecay(0f, 1f), 0f);
            // ExpDecay starts at 0 and, for a large first argument, approaches 1 without exceeding
            // it.
            Assert.IsTrue(CurveUtil.ExpDecay(10000f, 1f) >= 0.999f);
            Assert.IsTrue(CurveUtil.ExpDecay(10000f, 1f) <= 1.000f);

            // イージングのテスト
                TestEasingCurve(CurveUtil.SmoothStep, true, true);
                // Each call asserts exact values 0 at s = 0 and 1 at s = 1. The flags add a slope
                // below 1 at the start (ease-in) or at the end (ease-out).
                TestEasingCurve(CurveUtil.SmoothStepC2, true, true);
                TestEasingCurve(CurveUtil.SinStep, true, true);
                TestEasingCurve(CurveUtil.SmoothStep, true, true);
                TestEasingCurve(CurveUtil.CubicEaseIn, true, false);
                TestEasingCurve(CurveUtil.CubicEaseOut, false, true);
                TestEasingCurve(CurveUtil.CubicEaseInOut, true, true);
                TestEasingCurve(CurveUtil.QuartEaseIn, true, false);
                TestEasingCurve(CurveUtil.QuartEaseOut, false, true);
                TestEasingCurve(CurveUtil.QuartEaseInOut, true, true);
                TestEasingCurve(CurveUtil.QuintEaseIn, true, false);
                TestEasingCurve(CurveUtil.QuintEaseOut, false, true);
                TestEasingCurve(CurveUtil.QuintEaseInOut, true, true);
                TestEasingCurve(CurveUtil.SinEaseIn, true, false);
                TestEasingCurve(CurveUtil.SinEaseOut, false, true);
                TestEasingCurve(CurveUtil.SinEaseInOut, true, true);
                // The exponential curves are passed false for both flags, so only their endpoint
                // values are asserted.
                TestEasingCurve((float s) => CurveUtil.ExpEaseIn(s, 10f), false, false);
                TestEasingCurve((float s) => CurveUtil.ExpEaseOut(s, 10f), false, false);
                TestEasingCurve((float s) => CurveUtil.ExpEaseInOut(s, 10f), false, false);
                TestEasingCurve((float s) => CurveUtil.ElasticEaseIn(s, 0.4f), true, false);
                TestEasingCurve((float s) => CurveUtil.ElasticEaseOut(s, 0.4f), false, true);
                TestEasingCurve((float s) => CurveUtil.ElasticEaseInOut(s, 0.4f), true, true);
                TestEasingCurve((float s) => CurveUtil.BounceEaseIn(s), true, false);
                TestEasingCurve((float s) => CurveUtil.BounceEaseOut(s), false, true);
                TestEasingCurve((float s) => CurveUtil.BounceEaseInOut(s), true, true);
                // The 0.5 exponent is checked for a slope below 1 at the start only, and 1.5 at
                // the end only.
                TestEasingCurve((float s) => CurveUtil.GammaCorrect(s, 0.5f), true, false);
                TestEasingCurve((float s) => CurveUtil.GammaCorrect(s, 1.5f), false, true);

            // バイアスのテスト
            AssertExtensions.Is(CurveUtil.Bias(0f, 0.2f), 0f);
            // Bias keeps 0 and 1 fixed and maps 0.5 to its second argument: Bias(0.5, 0.2) ≈ 0.2
            // and Bias(0.5, 0.8) ≈ 0.8.
            AssertExtensions.IsApproximately(CurveUtil.Bias(0.5f, 0.2f), 0.2f, 0.00001f);
            AssertExtensions.Is(CurveUtil.Bias(1f, 0.2f), 1f);
            AssertExtensions.Is(CurveUtil.Bias(0f, 0.8f), 0f);
            AssertExtensions.IsApproximately(CurveUtil.Bias(0.5f, 0.8f), 0.8f, 0.00001f);
            AssertExtensions.Is(CurveUtil.Bias(1f, 0.8f), 1f);

            // ゲインのテスト
            AssertExtensions.Is(CurveUtil.Gain(0f, 0.2f), 0f);
            // Gain keeps 0, 0.5 and 1 fixed. With 0.2 it lifts 0.25 and lowers 0.75; with 0.8 it
            // does the opposite.
            AssertExtensions.Is(CurveUtil.Gain(0.5f, 0.2f), 0.5f);
            AssertExtensions.Is(CurveUtil.Gain(1f, 0.2f), 1f);
            Assert.IsTrue(CurveUtil.Gain(0.25f, 0.2f) > 0.25f);
            Assert.IsTrue(CurveUtil.Gain(0.75f, 0.2f) < 0.75f);
            AssertExtensions.Is(CurveUtil.Gain(0f, 0.8f), 0f);
            AssertExtensions.Is(CurveUtil.Gain(0.5f, 0.8f), 0.5f);
            AssertExtensions.Is(CurveUtil.Gain(1f, 0.8f), 1f);
            Assert.IsTrue(CurveUtil.Gain(0.25f, 0.8f) < 0.25f);
            Assert.IsTrue(CurveUtil.Gain(0.75f, 0.8f) > 0.75f);
        }

        /// <summary>
        /// Endpoint values are compared exactly. A numeric slope below 1 at an end means the curve
        /// moves slower there than the identity s; only this upper bound is checked, so a negative
        /// slope at an end also passes.
        /// </summary>
        void TestEasingCurve(CurveUtil.Curve<float> easing, bool easeIn, bool easeOut) {
            AssertExtensions.Is(easing(0f), 0f);
            AssertExtensions.Is(easing(1f), 1f);
            if (easeIn) {
                Assert.IsTrue(CurveUtil.CalcVelocity(easing, 0f, 0.00001f) < 1f);
            }
            if (easeOut) {
                Assert.IsTrue(CurveUtil.CalcVelocity(easing, 1f, 0.00001f) < 1f);
            }
        }

        /// <summary>
        /// Fades a new CanvasGroup over 0.1 units on its own TimeNode. Each check runs after the
        /// yielded animation ends, so only the final alpha is asserted.
        /// </summary>
        public IEnumerator CanvasGroupExtensionsCoroutineTest() {
            var target = new GameObject().AddComponent<CanvasGroup>();
            var time = 0.1f;
            var node = TimeNode.Root.MakeNode(nameof(CanvasGroupExtensionsCoroutineTest));

            // Fade evaluates the curve up to s = 1, so 0.75s ends at 0.75.
            yield return target.Fade((float s) => 0.75f * s, time: time, timeNode: node);
            AssertExtensions.Is(target.alpha, 0.75f);
            yield return target.FadeTo(0.25f, time: time, timeNode: node);
            AssertExtensions.Is(target.alpha, 0.25f);
            // FadeTo the current alpha with an easing curve must leave alpha at 0.25, which checks
            // that a zero-distance move ends on the target.
            yield return target.FadeTo(0.25f, (float s) => CurveUtil.CubicEaseIn(s), time: time, timeNode: node);
            AssertExtensions.Is(target.alpha, 0.25f);

            // RemoveNode uses the same nameof string given to MakeNode, which pairs the removal
            // with the node created at the start.
            TimeNode.Root.RemoveNode(nameof(CanvasGroupExtensionsCoroutineTest));
            UnityEngine.Object.Destroy(target.gameObject);
        }

        /// <summary>
        /// SetAlpha changes only alpha. SetRGB changes only the three colour channels: passing a
        /// Color with alpha 0.5 still leaves alpha at 0.25. SetTexture2D must give the Image a
        /// sprite whose texture is tex.
        /// </summary>
        public void ImageExtensionsTest() {
            var target = new GameObject().AddComponent<Image>();
            var tex = new Texture2D(123, 456);
            target.SetAlpha(0.25f);
            AssertExtensions.Is(target.color.a, 0.25f);
            target.SetRGB(0.2f, 0.3f, 0.4f);
            AssertExtensions.Is(target.color, new Color(0.2f, 0.3f, 0.4f, 0.25f));
            target.SetRGB(new Color(0.9f, 0.8f, 0.7f, 0.5f));
            AssertExtensions.Is(target.color, new Color(0.9f, 0.8f, 0.7f, 0.25f));
            target.SetTexture2D(tex);
            AssertExtensions.Is(target.sprite.texture, tex);
            UnityEngine.Object.Destroy(target.gameObject);
        }

        /// <summary>
        /// Tint drives all four channels from the curve at s = 1, while Fade and FadeTo drive only
        /// alpha, each over 0.05 units.
        /// </summary>
        public IEnumerator ImageExtensionsCoroutineTest() {
            var target = new GameObject().AddComponent<Image>();
            var time = 0.05f;
            var node = TimeNode.Root.MakeNode(nameof(ImageExtensionsCoroutineTest));

            yield return target.Tint((float s) => new Color(s * 0.2f, s * 0.3f, s * 0.4f, s * 0.5f), time: time, timeNode: node);
            AssertExtensions.Is(target.color, new Color(0.2f, 0.3f, 0.4f, 0.5f));
            yield return target.TintTo(new Color(0.9f, 0.8f, 0.7f, 0.6f), time: time, timeNode: node);
            AssertExtensions.Is(target.color, new Color(0.9f, 0.8f, 0.7f, 0.6f));

            yield return target.Fade((float s) => s * 0.75f, time: time, timeNode: node);
            AssertExtensions.Is(target.color.a, 0.75f);
            yield return target.FadeTo(0.35f, time: time, timeNode: node);
            AssertExtensions.Is(target.color.a, 0.35f);

            TimeNode.Root.RemoveNode(nameof(ImageExtensionsCoroutineTest));
            UnityEngine.Object.Destroy(target.gameObject);
        }

        /// <summary>
        /// Area is width × height (3 × 4 = 12). IsValid requires both width and height above zero,
        /// so a zero or negative size fails.
        /// </summary>
        public void RectExtensionsTest() {
            AssertExtensions.Is(new Rect(1f, 2f, 3f, 4f).Area(), 12f);
            AssertExtensions.IsTrue(new Rect(0f, 0f, 1f, 2f).IsValid());
            AssertExtensions.IsFalse(new Rect(0f, 0f, 0f, 2f).IsValid());
            AssertExtensions.IsFalse(new Rect(0f, 0f, 1f, 0f).IsValid());
            AssertExtensions.IsFalse(new Rect(0f, 0f, -1f, -2f).IsValid());

            // Contains(point, margin) widens the rectangle by the margin. The rect spans x 0..2
            // and y 1..4, and each test point lies 0.5 outside one side, so margin 0.8 accepts it
            // and 0.1 rejects it.
            AssertExtensions.IsTrue(new Rect(0f, 1f, 2f, 3f).Contains(new Vector2(-0.5f, 1f), 0.8f));
            AssertExtensions.IsTrue(new Rect(0f, 1f, 2f, 3f).Contains(new Vector2(0f, 0.5f), 0.8f));
            AssertExtensions.IsFalse(new Rect(0f, 1f, 2f, 3f).Contains(new Vector2(0f, 0.5f), 0.1f));
            AssertExtensions.IsFalse(new Rect(0f, 1f, 2f, 3f).Contains(new Vector2(-0.5f, 1f), 0.1f));
            AssertExtensions.IsTrue(new Rect(0f, 1f, 2f, 3f).Contains(new Vector2(2.5f, 1f), 0.8f));
            AssertExtensions.IsTrue(new Rect(0f, 1f, 2f, 3f).Contains(new Vector2(0f, 4.5f), 0.8f));
            AssertExtensions.IsFalse(new Rect(0f, 1f, 2f, 3f).Contains(new Vector2(2.5f, 1f), 0.1f));
            AssertExtensions.IsFalse(new Rect(0f, 1f, 2f, 3f).Contains(new Vector2(0f, 4.5f), 0.1f));

            // CutX takes an absolute x. The rect spans x 1..4: a cut at 0 leaves no left part and
            // the whole rect on the right, a cut at 2 gives widths 1 and 2, and a cut at 5 leaves
            // no right part.
            var cx0 = new Rect(1f, 2f, 3f, 4f).CutX(0f);
            Assert.IsTrue(!cx0.left.HasValue);
            cx0 = new Rect(1f, 2f, 3f, 4f).CutX(0f);
            AssertExtensions.Is(cx0.right.Value, new Rect(1f, 2f, 3f, 4f));
            cx0 = new Rect(1f, 2f, 3f, 4f).CutX(2f);
            AssertExtensions.Is(cx0.left.Value, new Rect(1f, 2f, 1, 4f));
            cx0 = new Rect(1f, 2f, 3f, 4f).CutX(2f);
            AssertExtensions.Is(cx0.right.Value, new Rect(2f, 2f, 2, 4f));
            cx0 = new Rect(1f, 2f, 3f, 4f).CutX(5f);
            AssertExtensions.Is(cx0.left.Value, new Rect(1f, 2f, 3, 4f));
            cx0 = new Rect(1f, 2f, 3f, 4f).CutX(5f);
            Assert.IsTrue(!cx0.right.HasValue);

            // CutY works the same on y 2..6: a cut at 3 gives a bottom of height 1 and a top
            // starting at y 3 with height 3, and a cut at 7 leaves no top.
            var cy0 = new Rect(1f, 2f, 3f, 4f).CutY(0f);
            Assert.IsTrue(!cy0.bottom.HasValue);
            cy0 = new Rect(1f, 2f, 3f, 4f).CutY(0f);
            AssertExtensions.Is(cy0.top.Value, new Rect(1f, 2f, 3f, 4f));
            cy0 = new Rect(1f, 2f, 3f, 4f).CutY(3f);
            AssertExtensions.Is(cy0.bottom.Value, new Rect(1f, 2f, 3f, 1f));
            cy0 = new Rect(1f, 2f, 3f, 4f).CutY(3f);
            AssertExtensions.Is(cy0.top.Value, new Rect(1f, 3f, 3f, 3f));
            cy0 = new Rect(1f, 2f, 3f, 4f).CutY(7f);
            AssertExtensions.Is(cy0.bottom.Value, new Rect(1f, 2f, 3f, 4f));
            cy0 = new Rect(1f, 2f, 3f, 4f).CutY(7f);
            Assert.IsTrue(!cy0.top.HasValue);


            // IsAdjacent returns which side of (x 1..4, y 2..6) the other rect touches along a
            // shared length: 1 left, 2 right, 3 lower y, 4 higher y. A corner contact such as
            // (0,0,1,1), or a gap such as x 5..6, gives 0.
            AssertExtensions.Is(new Rect(1f, 2f, 3f, 4f).IsAdjacent(new Rect(0f, 0f, 1f, 1f), 0.00001f), 0);
            AssertExtensions.Is(new Rect(1f, 2f, 3f, 4f).IsAdjacent(new Rect(0f, 0f, 1f, 3f), 0.00001f), 1);
            AssertExtensions.Is(new Rect(1f, 2f, 3f, 4f).IsAdjacent(new Rect(4f, 0f, 7f, 1f), 0.00001f), 0);
            AssertExtensions.Is(new Rect(1f, 2f, 3f, 4f).IsAdjacent(new Rect(4f, 0f, 1f, 3f), 0.00001f), 2);
            AssertExtensions.Is(new Rect(1f, 2f, 3f, 4f).IsAdjacent(new Rect(5f, 0f, 1f, 2f), 0.00001f), 0);
            AssertExtensions.Is(new Rect(1f, 2f, 3f, 4f).IsAdjacent(new Rect(1f, 0f, 1f, 2f), 0.00001f), 3);
            AssertExtensions.Is(new Rect(1f, 2f, 3f, 4f).IsAdjacent(new Rect(5f, 6f, 1f, 2f), 0.00001f), 0);
            AssertExtensions.Is(new Rect(1f, 2f, 3f, 4f).IsAdjacent(new Rect(1f, 6f, 1f, 2f), 0.00001f), 4);

            // Random integer rects (int Random.Range excludes the maximum, so positions are −5..7
            // and sizes 1..7). Intersects must return a value exactly when Unity's Overlaps is
            // true, and it must be no larger than either rect; when p contains q it must equal q.
            for (int i = 0; i < 1000; i++) {
                var p = new Rect(UnityEngine.Random.Range(-5, 8), UnityEngine.Random.Range(-5, 8), UnityEngine.Random.Range(1, 8), UnityEngine.Random.Range(1, 8));
                var q = new Rect(UnityEngine.Random.Range(-5, 8), UnityEngine.Random.Range(-5, 8), UnityEngine.Random.Range(1, 8), UnityEngine.Random.Range(1, 8));
                var o = p.Intersects(q);
                if (p.Overlaps(q)) {
                    AssertExtensions.IsTrue(o.HasValue);
                    AssertExtensions.IsTrue(p.Area() >= o.Value.Area());
                    AssertExtensions.IsTrue(q.Area() >= o.Value.Area());
                } else {
                    AssertExtensions.IsTrue(!o.HasValue);
                }
                if (p.Contains(q)) {
                    AssertExtensions.Is(o.Value.Area(), q.Area());
                }
                var b = p.Unites(q);
                b.Contains(p);
                b.Contains(q);
            }
        }

        /// <summary>
        /// SetLocalScale(float) sets all three axes. The Vector2 overload keeps z, so after the
        /// first call z stays 2, giving (4, 3, 2). SetRadian sets the z rotation from radians: π/3
        /// reads back as 60 degrees.
        /// </summary>
        public void RectTransformExtensionsTest() {
            var t = new GameObject().AddComponent<RectTransform>();
            t.SetLocalScale(2f);
            AssertExtensions.Is(t.localScale, new Vector3(2f, 2f, 2f));
            t.SetLocalScale(new Vector2(4f, 3f));
            AssertExtensions.Is(t.localScale, new Vector3(4f, 3f, 2f));
            t.SetLocalScale(new Vector3(5f, 6f, 7f));
            AssertExtensions.Is(t.localScale, new Vector3(5f, 6f, 7f));

            t.SetRadian(Mathf.PI / 3f);
            AssertExtensions.IsApproximately(t.localRotation.eulerAngles.z, 60f, 0.00001f);

            UnityEngine.Object.Destroy(t.gameObject);
        }

        /// <summary>
        /// Each animation ends at its curve's value at s = 1, so an easing argument changes the
        /// path but not the end. MoveScale takes a Vector2, and z scale stays at the default 1. The
        /// MoveAngle values are radians and read back as degrees: π/2 gives 90.
        /// </summary>
        public IEnumerator RectTransformExtensionsCoroutineTest() {
            var target = new GameObject().AddComponent<RectTransform>();
            var time = 0.1f;
            var node = TimeNode.Root.MakeNode(nameof(RectTransformExtensionsCoroutineTest));

            yield return target.Move((float x) => new Vector2(1f + x, 2f + x), time: time, timeNode: node);
            AssertExtensions.Is(target.anchoredPosition, new Vector2(2f, 3f));
            yield return target.Move((float x) => new Vector2(2f + x, 3f + x), (float s) => CurveUtil.CubicEaseIn(s), time: time, timeNode: node);
            AssertExtensions.Is(target.anchoredPosition, new Vector2(3f, 4f));
            yield return target.MoveTo(new Vector2(5f, 6f), time: time, timeNode: node);
            AssertExtensions.Is(target.anchoredPosition, new Vector2(5f, 6f));
            yield return target.MoveTo(new Vector2(7f, 8f), (float s) => CurveUtil.CubicEaseIn(s), time: time, timeNode: node);
            AssertExtensions.Is(target.anchoredPosition, new Vector2(7f, 8f));

            yield return target.MoveScale((float x) => new Vector2(0.5f * x, 0.3f * x), time: time, timeNode: node);
            AssertExtensions.Is(target.localScale, new Vector3(0.5f, 0.3f, 1f));
            yield return target.MoveScale((float x) => new Vector2(0.2f * x, 0.8f * x), (float s) => CurveUtil.CubicEaseIn(s), time: time, timeNode: node);
            AssertExtensions.Is(target.localScale, new Vector3(0.2f, 0.8f, 1f));
            yield return target.MoveScaleTo(new Vector2(1.2f, 1.5f), time: time, timeNode: node);
            AssertExtensions.Is(target.localScale, new Vector3(1.2f, 1.5f, 1f));
            yield return target.MoveScaleTo(new Vector2(1.2f, 1.5f), (float s) => CurveUtil.CubicEaseIn(s), time: time, timeNode: node);
            AssertExtensions.Is(target.localScale, new Vector3(1.2f, 1.5f, 1f));

            yield return target.MoveAngle((float x) => x * Mathf.PI * 0.5f, time: time, timeNode: node);
            AssertExtensions.IsApproximately(target.localRotation.eulerAngles.z, 90f, 0.00001f);
            yield return target.MoveAngle((float x) => x * Mathf.PI / 3f, (float s) => CurveUtil.CubicEaseIn(s), time: time, timeNode: node);
            AssertExtensions.IsApproximately(target.localRotation.eulerAngles.z, 60f, 0.00001f);
            yield return target.MoveAngleTo(Mathf.PI * 0.25f, time: time, timeNode: node);
            AssertExtensions.IsApproximately(target.localRotation.eulerAngles.z, 45f, 0.00001f);
            yield return target.MoveAngleTo(Mathf.PI / 6f, (float s) => CurveUtil.CubicEaseIn(s), time: time, timeNode: node);
            AssertExtensions.IsApproximately(target.localRotation.eulerAngles.z, 30f, 0.00001f);

            TimeNode.Root.RemoveNode(nameof(RectTransformExtensionsCoroutineTest));
            UnityEngine.Object.Destroy(target.gameObject);
        }

        /// <summary>
        /// SetAlpha on a SpriteRenderer must change the colour's alpha.
        /// </summary>
        public void SpriteRendererExtensionsTest() {
            var target = new GameObject().AddComponent<SpriteRenderer>();
            target.SetAlpha(0.123f);
            AssertExtensions.Is(target.color.a, 0.123f);
            UnityEngine.Object.Destroy(target.gameObject);
        }

        /// <summary>
        /// Multiplying a Color by s scales all four channels, so Tint ends at the full colour at s
        /// = 1. Fade and FadeTo then change only alpha.
        /// </summary>
        public IEnumerator SpriteRendererExtensionsCoroutineTest() {
            var target = new GameObject().AddComponent<SpriteRenderer>();
            var time = 0.1f;
            var node = TimeNode.Root.MakeNode(nameof(SpriteRendererExtensionsCoroutineTest));

            yield return target.Tint((float s) => s * new Color(0.2f, 0.3f, 0.4f, 0.5f), time: time, timeNode: node);
            AssertExtensions.Is(target.color, new Color(0.2f, 0.3f, 0.4f, 0.5f));
            yield return target.TintTo(new Color(0.5f, 0.4f, 0.3f, 0.2f), time: time, timeNode: node);
            AssertExtensions.Is(target.color, new Color(0.5f, 0.4f, 0.3f, 0.2f));

            yield return target.Fade((float s) => s * 0.876f, time: time, timeNode: node);
            AssertExtensions.Is(target.color.a, 0.876f);
            yield return target.FadeTo(0.123f, time: time, timeNode: node);
            AssertExtensions.Is(target.color.a, 0.123f);

            TimeNode.Root.RemoveNode(nameof(SpriteRendererExtensionsCoroutineTest));
            UnityEngine.Object.Destroy(target.gameObject);
        }

        public void TransformExtensionsTest() {
            var parent = new GameObject().transform;
            var child0 = new GameObject().transform;
            child0.SetParent(parent);
            parent.position = new Vector3(1f, 2f, 3f);
            child0.localPosition = new Vector3(4f, 5f, 6f);
            AssertExtensions.Is(child0.GetLocalX(), 4f);
            AssertExtensions.Is(child0.GetLocalY(), 5f);
            AssertExtensions.Is(child0.GetLocalZ(), 6f);
            AssertExtensions.Is(child0.GetX(), 5f);
            AssertExtensions.Is(child0.GetY(), 7f);
            AssertExtensions.Is(child0.GetZ(), 9f);
            parent.SetX(4f);
            parent.SetY(3f);
            parent.SetZ(2f);
            child0.SetLocalX(5f);
            child0.SetLocalY(4f);
            child0.SetLocalZ(3f);
            AssertExtensions.Is(child0.position, new Vector3(9f, 7f, 5f));
            AssertExtensions.Is(child0.localPosition, new Vector3(5f, 4f, 3f));
            // SetXY and SetLocalXY change x and y only; world XY becomes (2+5, 3+6) = (7,9).
            parent.SetXY(2f, 3f);
            child0.SetLocalXY(5f, 6f);
            AssertExtensions.Is(child0.GetXY(), new Vector2(7f, 9f));
            AssertExtensions.Is(child0.GetLocalXY(), new Vector2(5f, 6f));

            UnityEngine.Object.Destroy(child0.gameObject);
            UnityEngine.Object.Destroy(parent.gameObject);
        }

        /// <summary>
        /// Transform.Move drives world position, so the curve's value at s = 1, (2,3,4), is where
        /// the object ends.
        /// </summary>
        public IEnumerator TransformExtensionsCoroutineTest() {
            var tr = new GameObject().transform;
            var time = 0.05f;
            var node = TimeNode.Root.MakeNode(nameof(TransformExtensionsCoroutineTest));

            yield return tr.Move((float s) => new Vector3(s + 1f, s + 2f, s + 3f), time: time, timeNode: node);
            AssertExtensions.Is(tr.position, new Vector3(2f, 3f, 4f));
            yield return tr.Move((float s) => new Vector3(s + 4f, s + 5f, s + 6f), (float s) => CurveUtil.CubicEaseInOut(s), time: time, timeNode: node);
            AssertExtensions.Is(tr.position, new Vector3(5f, 6f, 7f));

            // Positional arguments here give time 0.2 instead of the shared 0.05.
            yield return tr.MoveTo(new Vector3(6f, 5f, 4f), 0.2f, node);
            AssertExtensions.Is(tr.position, new Vector3(6f, 5f, 4f));
            yield return tr.MoveTo(new Vector3(8f, 7f, 6f), (float s) => CurveUtil.CubicEaseInOut(s), time: time, timeNode: node);
            AssertExtensions.Is(tr.position, new Vector3(8f, 7f, 6f));

            // JumpTo is checked only for ending exactly at its target; the 5f argument has no
            // assertion of its own.
            yield return tr.JumpTo(new Vector3(3f, 2f, 1f), 5f, time, node);
            AssertExtensions.Is(tr.position, new Vector3(3f, 2f, 1f));

            // QuakeX must return the object to its starting position within 0.00001.
            yield return tr.QuakeX(1f, 10f, time, node);
            AssertExtensions.IsApproximately(tr.position, new Vector3(3f, 2f, 1f), 0.00001f);

            TimeNode.Root.RemoveNode(nameof(TransformExtensionsCoroutineTest));
            UnityEngine.Object.Destroy(tr.gameObject);
        }

        /// <summary>
        /// Radian returns the vector's angle, and the zero vector gives 0. For v = (1, √3) the
        /// angle is π/3. The rotated cases show results wrapped into (−π, π]: π/3 + π comes back as
        /// π/3 − π, π/3 + 4π/3 as −π/3, and π/3 + 2π + π/3 as 2π/3.
        /// </summary>
        public void Vector2ExtensionsTest() {
            AssertExtensions.Is(Vector2.zero.Radian(), 0f);
            var v = new Vector2(1f, Mathf.Sqrt(3f));
            AssertExtensions.IsApproximately(v.Radian(), Mathf.PI / 3f, 0.00001f);
            AssertExtensions.IsApproximately(v.Rotated(Mathf.PI).Radian(), Mathf.PI / 3f - Mathf.PI, 0.00001f);
            AssertExtensions.IsApproximately(v.Rotated(Mathf.PI * 4f / 3f).Radian(), -Mathf.PI / 3f, 0.00001f);

            AssertExtensions.IsApproximately(v.Rotated(Mathf.PI * 5f / 3f).Radian(), 0f, 0.00001f);
            AssertExtensions.IsApproximately(v.Rotated(Mathf.PI * 2f).Radian(), Mathf.PI / 3f, 0.00001f);
            AssertExtensions.IsApproximately(v.Rotated(Mathf.PI * 2f + Mathf.PI / 3f).Radian(), Mathf.PI - Mathf.PI / 3f, 0.00001f);

            // The fixed-angle helpers must match Rotated with π/2, π and 3π/2.
            AssertExtensions.IsApproximately(v.Rotated90(), v.Rotated(Mathf.PI * 0.5f), 0.00001f);
            AssertExtensions.IsApproximately(v.Rotated180(), v.Rotated(Mathf.PI), 0.00001f);
            AssertExtensions.IsApproximately(v.Rotated270(), v.Rotated(Mathf.PI * 1.5f), 0.00001f);
        }

        public void Vector3ExtensionsTest() {
            // XY keeps x and y and drops z.
            AssertExtensions.Is(new Vector3(1f, 2f, 3f).XY(), new Vector2(1f, 2f));
        }

        /// <summary>
        /// Each expected point is written in a local frame where the line is the x-axis; pxy
        /// rotates that frame by π/6 and shifts it by (2,3), and vxy rotates directions only. The
        /// checks therefore also test that results do not depend on axis-aligned input.
        /// </summary>
        public void GeomTest() {
            Func<float, float, Vector2> vxy = (x, y) => new Vector2(x, y).Rotated(Mathf.PI / 6);
            Func<float, float, Vector2> pxy = (x, y) => new Vector2(x, y).Rotated(Mathf.PI / 6) + new Vector2(2, 3);
            var line = new Geom.Line2d(pxy(0, 0), vxy(1, 0));

            AssertExtensions.IsApproximately(line.Origin, pxy(0, 0), 0.00001f);
            AssertExtensions.IsApproximately(line.Direction, vxy(1, 0), 0.00001f);
            // Flip reverses the line in place, while Flipped returns a reversed copy: after
            // reading it, Direction is still vxy(−1,0). The second Flip restores the original
            // direction.
            line.Flip();
            AssertExtensions.IsApproximately(line.Direction, vxy(-1, 0), 0.00001f);
            AssertExtensions.IsApproximately(line.Flipped.Direction, vxy(1, 0), 0.00001f);
            AssertExtensions.IsApproximately(line.Direction, vxy(-1, 0), 0.00001f);
            line.Flip();
            // For local point (2,3): ProjectionDot is the distance along the direction (2),
            // Projection is the foot point (2,0), and Height is the perpendicular offset (3). The
            // InLeftSide checks below show positive local y is the left side.
            AssertExtensions.IsApproximately(line.ProjectionDot(pxy(2, 3)), 2f, 0.00001f);
            AssertExtensions.IsApproximately(line.Projection(pxy(2, 3)), pxy(2, 0), 0.00001f);
            AssertExtensions.IsApproximately(line.Height(pxy(2, 3)), 3f, 0.00001f);
            AssertExtensions.IsApproximately(line.GetPoint(0.2f), pxy(0.2f, 0), 0.00001f);
            AssertExtensions.IsTrue(line.Contains(pxy(-3,  0), 0.00001f));
            AssertExtensions.IsTrue(line.Contains(pxy( 5,  0), 0.00001f));
            AssertExtensions.IsFalse(line.Contains(pxy(-3,  2), 0.00001f));
            AssertExtensions.IsTrue(line.InLeftSide(pxy(3, 1), 0.00001f));
            AssertExtensions.IsFalse(line.InRightSide(pxy(3, 1), 0.00001f));
            AssertExtensions.IsFalse(line.InLeftSide(pxy(3, -1), 0.00001f));
            AssertExtensions.IsTrue(line.InRightSide(pxy(3, -1), 0.00001f));

            // Lines parallel to this one, in either direction, and segments that stay off the
            // x-axis or run parallel to it give null. The line through local (2,1) with direction
            // (1,1) meets y = 0 at x = 1; the segment from (1,−3) to (3,3) meets it at its
            // midpoint x = 2.
            Assert.IsTrue(line.IntersectionPoint(new Geom.Line2d( pxy(1,  1), vxy(1, 0)), 0.00001f) == null);
            Assert.IsTrue(line.IntersectionPoint(new Geom.Line2d( pxy(2,  3), vxy(-1, 0)), 0.00001f) == null);
            Assert.IsTrue(line.IntersectionPoint(new Geom.LineSegment2d( pxy(1,  1), pxy(-1, 2)), 0.00001f) == null);
            Assert.IsTrue(line.IntersectionPoint(new Geom.LineSegment2d( pxy(1,  1), pxy(2, 1)), 0.00001f) == null);
            AssertExtensions.IsApproximately(line.IntersectionPoint(new Geom.Line2d( pxy(2,  1), vxy(1, 1)), 0.00001f).Value, pxy( 1, 0), 0.00001f);
            AssertExtensions.IsApproximately(line.IntersectionPoint(new Geom.Line2d( pxy(2,  1), vxy(1, -1)), 0.00001f).Value, pxy( 3, 0), 0.00001f);
            AssertExtensions.IsApproximately(line.IntersectionPoint(new Geom.LineSegment2d( pxy(1,  2), pxy(-1, -2)), 0.00001f).Value, pxy( 0, 0), 0.00001f);
            AssertExtensions.IsApproximately(line.IntersectionPoint(new Geom.LineSegment2d( pxy(1,  -3), pxy(3, 3)), 0.00001f).Value, pxy( 2, 0), 0.00001f);

            // The segment runs from local x −0.25 to 1.75, so its length is 2. ClosestPoint clamps
            // to the nearer endpoint for points beyond either end, otherwise it returns the
            // perpendicular foot; Contains rejects x = −1 and x = 2, which lie on the line but
            // outside the segment.
            var seg = new Geom.LineSegment2d(pxy(0-0.25f, 0), pxy(2-0.25f, 0));
            AssertExtensions.IsApproximately(seg.Length, 2, 0.00001f);
            AssertExtensions.IsApproximately(seg.Start, pxy(-0.25f, 0), 0.00001f);
            AssertExtensions.IsApproximately(seg.End, pxy(1.75f, 0), 0.00001f);
            AssertExtensions.IsApproximately(seg.Direction, vxy(1, 0), 0.00001f);
            seg.Flip();
            AssertExtensions.IsApproximately(seg.Direction, vxy(-1, 0), 0.00001f);
            AssertExtensions.IsApproximately(seg.Flipped.Direction, vxy(1, 0), 0.00001f);
            AssertExtensions.IsApproximately(seg.Direction, vxy(-1, 0), 0.00001f);
            seg.Flip();
            AssertExtensions.IsApproximately(seg.ClosestPoint(pxy(-1, 2)), pxy(-0.25f, 0), 0.00001f);
            AssertExtensions.IsApproximately(seg.ClosestPoint(pxy(0, 3)), pxy(0, 0), 0.00001f);
            AssertExtensions.IsApproximately(seg.ClosestPoint(pxy(1, -2)), pxy(1, 0), 0.00001f);
            AssertExtensions.IsApproximately(seg.ClosestPoint(pxy(2, -3)), pxy(1.75f, 0), 0.00001f);
            AssertExtensions.IsFalse(seg.Contains(pxy(-1, 0), 0.00001f));
            AssertExtensions.IsTrue(seg.Contains(pxy(0, 0), 0.00001f));
            AssertExtensions.IsTrue(seg.Contains(pxy(1, 0), 0.00001f));
            AssertExtensions.IsFalse(seg.Contains(pxy(2, 0), 0.00001f));

            // Unlike the infinite line, the segment gives null for a crossing at x = −1, outside
            // its span. A line or segment crossing inside x −0.25..1.75 returns the crossing
            // point.
            Assert.IsTrue(seg.IntersectionPoint(new Geom.Line2d(pxy(1, 1), vxy(1, 0)), 0.00001f) == null);
            Assert.IsTrue(seg.IntersectionPoint(new Geom.LineSegment2d(pxy(-1, 1), pxy(-1, -2)), 0.00001f) == null);
            Assert.IsTrue(seg.IntersectionPoint(new Geom.LineSegment2d(pxy(1, 1), pxy(1, 2)), 0.00001f) == null);
            AssertExtensions.IsApproximately(seg.IntersectionPoint(new Geom.Line2d(pxy(2, 1), vxy(1, 1)), 0.00001f).Value, pxy( 1, 0), 0.00001f);
            AssertExtensions.IsApproximately(seg.IntersectionPoint(new Geom.LineSegment2d(pxy(1, 2), pxy(-1, -2)), 0.00001f).Value, pxy( 0, 0), 0.00001f);

            // Hits returns the distance along the ray to the rect, as float?. From (−5,0) heading
            // +x the rect's edge at x = −1 is 4 away; from (0,−5) heading +y the edge at y = −2 is
            // 3 away.
            AssertExtensions.Is(new Geom.Raycast2d(new Vector2(-5f, 0f), new Vector2(1f, 0f)).Hits(Rect.MinMaxRect(-1f, -2f, 1f, 2f)), (float?)4f);
            AssertExtensions.Is(new Geom.Raycast2d(new Vector2(5f, 0f), new Vector2(-1f, 0f)).Hits(Rect.MinMaxRect(-1f, -2f, 1f, 2f)), (float?)4f);
            AssertExtensions.Is(new Geom.Raycast2d(new Vector2(0f, -5f), new Vector2(0f, 1f)).Hits(Rect.MinMaxRect(-1f, -2f, 1f, 2f)), (float?)3f);
            AssertExtensions.Is(new Geom.Raycast2d(new Vector2(0f, 5f), new Vector2(0f, -1f)).Hits(Rect.MinMaxRect(-1f, -2f, 1f, 2f)), (float?)3f);
        }

        public void RectPatchTest() {
        }

         public void QuadTreeTest() {
        }

        public void GraphTest() {
        }

        public void DijkstraTest() {
        }

        public void KeyCurveTest() {
            // Runs the same key curve checks once per interpolation mode.
            TestKeyCurveIntp(KeyCurve.Interpolation.Linear);
            TestKeyCurveIntp(KeyCurve.Interpolation.Cubic);
        }

        /// <summary>
        /// GetValue takes a normalized parameter, where 0 maps to StartTime and 1 to EndTime, while
        /// GetValueFromTime takes an absolute time. With keys at 2 and 5, GetValue(0) = 3 and
        /// GetValue(1) = 4. The extrapolation checks run at each stage: empty, one key, two keys,
        /// and many keys.
        /// </summary>
        void TestKeyCurveIntp(KeyCurve.Interpolation intp) {
            var key = new KeyCurve();
            key.interpolation = intp;
            key.extrapolation = KeyCurve.Extrapolation.Extend;
            AssertExtensions.Is(key.StartTime, 0); // アサートで落ちないことのみ確認
            AssertExtensions.Is(key.EndTime, 0); // アサートで落ちないことのみ確認
            AssertExtensions.Is(key.GetValue(0), 0); // アサートで落ちないことのみ確認
            TestKeyCurveExtp(key);

            // With one key, start and end are the same time, so GetValue(0) returns that key's
            // value, 3.
            key.AddKey(2f, 3f);
            AssertExtensions.Is(key.StartTime, 2f);
            AssertExtensions.Is(key.EndTime, 2f);
            AssertExtensions.Is(key.GetValue(0), 3f); // アサートで落ちないことのみ確認
            TestKeyCurveExtp(key);

            key.AddKey(5f, 4f);
            AssertExtensions.Is(key.StartTime, 2f);
            AssertExtensions.Is(key.EndTime, 5f);
            AssertExtensions.Is(key.GetValue(0), 3f); // アサートで落ちないことのみ確認
            AssertExtensions.Is(key.GetValue(1), 4f); // アサートで落ちないことのみ確認
            TestKeyCurveExtp(key);

            // Keys are added out of order, and times 2 and 5 are added again with new values. The
            // reads below return 1.5 and 4.5, so re-adding an existing time replaces its value.
            key.AddKey(1f, 0.5f);
            key.AddKey(3f, 3.5f);
            key.AddKey(2f, 1.5f);
            key.AddKey(4f, 2.5f);
            key.AddKey(6f, 5.5f);
            key.AddKey(5f, 4.5f);
            AssertExtensions.Is(key.StartTime, 1f);
            AssertExtensions.Is(key.EndTime, 6f);
            // Both interpolation modes must return each key's exact value at its own time.
            AssertExtensions.Is(key.GetValueFromTime(1), 0.5f);
            AssertExtensions.Is(key.GetValueFromTime(2), 1.5f);
            AssertExtensions.Is(key.GetValueFromTime(3), 3.5f);
            AssertExtensions.Is(key.GetValueFromTime(4), 2.5f);
            AssertExtensions.Is(key.GetValueFromTime(5), 4.5f);
            AssertExtensions.Is(key.GetValueFromTime(6), 5.5f);
            AssertExtensions.Is(key.GetValue(0), 0.5f);
            AssertExtensions.Is(key.GetValue(1), 5.5f);
            TestKeyCurveExtp(key);

            // There is no key at 0.2, and GetValue(0) stays 0.5. Removing the keys at 2 and 6
            // moves the end to time 5, so GetValue(1) becomes 4.5.
            key.RemoveKey(0.2f);
            key.RemoveKey(2f);
            key.RemoveKey(6f);
            AssertExtensions.Is(key.GetValue(0), 0.5f);
            AssertExtensions.Is(key.GetValue(1), 4.5f);
        }

        /// <summary>
        /// Compares each extrapolation mode in normalized time against a point mapped into [0,1] by
        /// hand. Clamp clamps, the Loop modes wrap with Mod 1, and the Mirror modes reflect with
        /// period 2: x = 1.3 gives Mod 1.3 and reflects to 0.7, and x = −0.4 gives Mod 1.6 and
        /// reflects to 0.4. The helper sets Extend again at the end.
        /// </summary>
        void TestKeyCurveExtp(KeyCurve keyCurve) {
            keyCurve.extrapolation = KeyCurve.Extrapolation.Clamp;
            for (float x = -4f; x <= 4f; x += 0.1f) {
                float y = Mathf.Clamp01(x);
                AssertExtensions.IsApproximately(keyCurve.GetValue(x), keyCurve.GetValue(y), 0.00001f);
            }

            keyCurve.extrapolation = KeyCurve.Extrapolation.Loop;
            for (float x = -4f; x <= 4f; x += 0.1f) {
                float y = MathUtil.Mod(x, 1.0f);
                AssertExtensions.IsApproximately(keyCurve.GetValue(x), keyCurve.GetValue(y), 0.00001f);
            }

            keyCurve.extrapolation = KeyCurve.Extrapolation.SmoothLoop;
            for (float x = -4f; x <= 4f; x += 0.1f) {
                float y = MathUtil.Mod(x, 1.0f);
                AssertExtensions.IsApproximately(keyCurve.GetValue(x), keyCurve.GetValue(y), 0.00001f);
            }
            // SmoothLoop must also give exactly equal values at both ends of the period.
            AssertExtensions.Is(keyCurve.GetValue(1.0f), keyCurve.GetValue(0.0f));

            keyCurve.extrapolation = KeyCurve.Extrapolation.Mirror;
            for (float x = -4f; x <= 4f; x += 0.1f) {
                float y = MathUtil.Mod(x, 2.0f);
                if (y > 1) {
                    y = 2f - y;
                }
                AssertExtensions.IsApproximately(keyCurve.GetValue(x), keyCurve.GetValue(y), 0.00001f);
            }

            keyCurve.extrapolation = KeyCurve.Extrapolation.SmoothMirror;
            for (float x = -4f; x <= 4f; x += 0.1f) {
                float y = MathUtil.Mod(x, 2.0f);
                if (y > 1) {
                    y = 2f - y;
                }
                AssertExtensions.IsApproximately(keyCurve.GetValue(x), keyCurve.GetValue(y), 0.00001f);
            }

            keyCurve.extrapolation = KeyCurve.Extrapolation.Extend;
        }

        public void MathUtilTest() {
            // Pins Unity math constants and logarithm identities to float literals within 0.00001.
            // Mathf.Log(a, b) is the log of a in base b, so Log(e, 2) = log₂e ≈ 1.4427 and Log(2,
            // e) = ln 2.
            AssertExtensions.IsApproximately(Mathf.Exp(1f), 2.71828174591064f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.Log(Mathf.Exp(1f), 2), 1.442695f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.Log10(Mathf.Exp(1f)), 0.4342945f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.Log(2, Mathf.Exp(1f)), 0.6931472f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.Log(10, Mathf.Exp(1f)), 2.3025851f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.Log(0.5f, Mathf.Exp(1f)), -0.6931472f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.PI, 3.1415927f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.PI * 2f, 6.2831855f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.PI * 0.5f, 1.5707964f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.PI / 3f, 1.0471976f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.PI / 4f, 0.7853982f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.PI / 6f, 0.5235988f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.Deg2Rad, 0.017453292f, 0.00001f);
            AssertExtensions.IsApproximately(1f / Mathf.PI, 0.31830987f, 0.00001f);
            AssertExtensions.IsApproximately(2f / Mathf.PI, 0.63661975f, 0.00001f);
            AssertExtensions.IsApproximately(1f / (Mathf.PI * 2f), 0.15915494f, 0.00001f);
            AssertExtensions.IsApproximately(Mathf.Rad2Deg, 57.295776f, 0.00001f);
            AssertExtensions.IsApproximately(1.4142135f, Mathf.Sqrt(2f), 0.00001f);
            AssertExtensions.IsApproximately(1.7320508f, Mathf.Sqrt(3f), 0.00001f);
            AssertExtensions.IsApproximately(0.8660254f, Mathf.Sqrt(3f) * 0.5f, 0.00001f);
            AssertExtensions.IsApproximately(1.7724539f, Mathf.Sqrt(Mathf.PI), 0.00001f);
            AssertExtensions.IsApproximately(0.70710677f, 1f / Mathf.Sqrt(2f), 0.00001f);
            AssertExtensions.IsApproximately(0.57735026f, 1f / Mathf.Sqrt(3f), 0.00001f);
            AssertExtensions.IsApproximately(1.1283792f, 2f / Mathf.Sqrt(Mathf.PI), 0.00001f);

            // AcosClamped and AsinClamped clamp input to [−1, 1] first, so ±1.5 give the same
            // angles as ±1.
            AssertExtensions.IsApproximately(MathUtil.AcosClamped(-1.5f), Mathf.Acos(-1f), 0.00001f);
            AssertExtensions.IsApproximately(MathUtil.AcosClamped(-1f), Mathf.Acos(-1f), 0.00001f);
            AssertExtensions.IsApproximately(MathUtil.AcosClamped(0.25f), Mathf.Acos(0.25f), 0.00001f);
            AssertExtensions.IsApproximately(MathUtil.AcosClamped(1f), Mathf.Acos(1f), 0.00001f);
            AssertExtensions.IsApproximately(MathUtil.AcosClamped(1.5f), Mathf.Acos(1f), 0.00001f);

            AssertExtensions.IsApproximately(MathUtil.AsinClamped(-1.5f), Mathf.Asin(-1f), 0.00001f);
            AssertExtensions.IsApproximately(MathUtil.AsinClamped(-1f), Mathf.Asin(-1f), 0.00001f);
            AssertExtensions.IsApproximately(MathUtil.AsinClamped(0.25f), Mathf.Asin(0.25f), 0.00001f);
            AssertExtensions.IsApproximately(MathUtil.AsinClamped(1f), Mathf.Asin(1f), 0.00001f);
            AssertExtensions.IsApproximately(MathUtil.AsinClamped(1.5f), Mathf.Asin(1f), 0.00001f);

            // Mod returns a result in [0, divisor) for a positive divisor, unlike C#'s %: Mod(−1,
            // 5) = 4 where −1 % 5 = −1, and Mod(−0.6, 1.5) = 0.9.
            AssertExtensions.Is(MathUtil.Mod(2, 5), 2);
            AssertExtensions.Is(MathUtil.Mod(6, 5), 1);
            AssertExtensions.Is(MathUtil.Mod(-1, 5), 4);
            AssertExtensions.IsApproximately(MathUtil.Mod(1.2f, 1.5f), 1.2f, 0.00001f);
            AssertExtensions.IsApproximately(MathUtil.Mod(1.8f, 1.5f), 0.3f, 0.00001f);
            AssertExtensions.IsApproximately(MathUtil.Mod(-0.6f, 1.5f), 0.9f, 0.00001f);
        }

        public void RandomUtilTest() {
            // テストを緩くする場合はここを調整する
            const float eps = 0.01f;
            {   // Bool() のテスト
                // One million draws at p = 0.2345 should give about 234500 trues; the observed
                // fraction must lie within eps = 0.01 of p.
                float p = 0.2345f;
                float n0 = 0;
                float count = 1000000;
                for (int i = 0; i < count; i++) {
                    if (RandomUtil.Bool(p)) {
                        n0 ++;
                    }
                }
                AssertExtensions.IsApproximately(n0 / count, p, eps);
            }
            {   // OnCircle() のテスト
                // Each point must lie on the radius-123 circle within 0.001, and its angle is
                // sorted into 32 equal bins. Each bin should hold about 1/32 ≈ 0.03125 of the
                // draws.
                var ary = new float[32];
                ary.Fill(0);
                float count = 1000000;
                float radius = 123f;
                for (int i = 0; i < count; i++) {
                    var v = RandomUtil.OnCircle(radius);
                    // Radian lies in (−π, π], so Mod maps it to [0, 2π) before scaling to a bin;
                    // e.g. −π/2 becomes 3π/2, which is 0.75 × 32 = bin 24.
                    AssertExtensions.IsApproximately(v.magnitude, radius, 0.001f);
                    // Check angular distribution
                    int index = (int)((MathUtil.Mod(v.Radian(), Mathf.PI * 2f) / (Mathf.PI * 2f)) * ary.Length);
                    // Float rounding can push an angle just below 0 to exactly 2π, which gives
                    // index 32; that case is folded into bin 0.
                    if (index == ary.Length) {
                        index = 0;
                    }
                    ary[index] ++;
                }
                foreach (var item in ary) {
                    AssertExtensions.IsApproximately(item / count, 1f / ary.Length, eps);
                }
            }
            {   // Shuffle() のテスト
                // Counts how often each of the 5! = 120 orderings of {0..4} appears after Shuffle;
                // every ordering must appear, each with frequency near 1/120 ≈ 0.00833.
                var stat = new Dictionary<int, float>();
                float count = 1000000;
                const int divisor = 120; // 5!
                for (int i = 0; i < count; i++) {
                    var array = new int[]{0, 1, 2, 3, 4};
                    RandomUtil.Shuffle(array);
                    // Folds the shuffled digits into one base-10 key: {3,0,4,1,2} becomes 30412. A
                    // leading 0 just shortens the number ({0,1,2,3,4} becomes 1234), and distinct
                    // orderings still give distinct keys.
                    var key = array.Aggregate((sum, num) => (10 * sum + num));
                    if (stat.ContainsKey(key)) {
                        stat[key] ++;
                    } else {
                        stat[key] = 1;
                    }
                }
                // 出現パターンを列挙して各パターンが同程度の確率で偏りなく発生することをチェック
                AssertExtensions.Is(stat.Count, divisor); // 場合の数の分だけ要素がある
                // The tolerance is 0.001 here, tighter than eps, because each expected frequency
                // is only about 0.0083.
                foreach (var val in stat.Values) {
                    AssertExtensions.IsApproximately(val / count, 1f / divisor, 0.001f);
                }
            }
            {   // Pick() のテスト
                // The array holds 0..15, so each picked element is also its own index into stat.
                // Each should be picked about 1/16 of the time.
                var array = Enumerable.Range(0, 16).ToArray();
                var stat = new int[array.Length];
                stat.Fill(0);
                float count = 1000000;
                for (int i = 0; i < count; i++) {
                    stat[RandomUtil.Pick(array)] ++; // ここで burn-in されてないと偏りが出る
                }
                foreach (var val in stat) {
                    AssertExtensions.IsApproximately(val / count, 1f / array.Length, eps);
                }
            }
            {   // PickAndPop() のテスト
                // A fresh 16-element list is built each iteration, so every draw is uniform over
                // all 16 values. The returned value must then be absent from the list, and since
                // the values are unique that shows it was removed.
                int count = 16;
                var stat = new int[count];
                stat.Fill(0);
                float N = 1000000;
                for (int i = 0; i < N; i++) {
                    var array = Enumerable.Range(0, count).ToList();
                    var num = RandomUtil.PickAndPop(array);
                    stat[num] ++;
                    Assert.IsTrue(!array.Where(j => j == num).Any()); // PickAndPop されていることのチェック
                }
                foreach (var val in stat) {
                    AssertExtensions.IsApproximately(val / N, 1f / count, eps);
                }
            }
        }

        public void TreeNodeTest() {
            // ランダムな根付き木を作ってテスト
            const int N = 256;
            // A new node is its own previous and next sibling and its own last leaf, with no
            // parent, children or Next. These are the starting conditions the mutations below rely
            // on.
            var nodes = new List<TestTreeNode>(N);
            TestTreeNode root;
            for (int i = 0; i < N; i++) {
                var n = new TestTreeNode(i, 0);
                n.Next.IsNull();
                n.Parent.IsNull();
                n.LastLeaf.Is(n);
                n.PrevSibling.Is(n);
                n.NextSibling.Is(n);
                n.FirstChild.IsNull();
                n.LastChild.IsNull();
                nodes.Add(n);
            }
            root = nodes[0];

            const int MutNum = 100000;
            for (int r = 0; r < MutNum; r++) {
                // p is the node attached as a child and c the one it goes under; p is drawn from
                // index 1 up, so node 0 never gains a parent.
                var p = nodes[UnityEngine.Random.Range(1, nodes.Count)]; // 子になるのは、根以外
                var c = nodes[UnityEngine.Random.Range(0, nodes.Count)]; // 親になることは、すでに別の子を持っていても構わない
                AssertExtensions.IsNotNull(p);
                AssertExtensions.IsNotNull(c);
                // Detaching first guarantees p is a root before the push, and the next two lines
                // assert that.
                p.Detach(); // 複数の親を出来ないように子は一度外す
                p.Parent.IsNull();
                p.IsRoot.IsTrue();
                // Even rounds append p as c's last child and odd rounds prepend it as first child.
                // A push may be refused, in which case p stays a root; only accepted pushes are
                // checked.
                if (r % 2 == 0) {
                    if (c.PushBack(p)) {
                        c.Is(p.Parent);
                        c.LastChild.Is(p);
                    }
                } else {
                    if (c.PushFront(p)) {
                        c.Is(p.Parent);
                        c.FirstChild.Is(p);
                    }
                }
            }

            // Sibling insertion: InsertBack places q right after s and InsertFront right before
            // it. Both nodes come from index 1 up, so the root never gets siblings.
            for (int r = 0; r < MutNum; r++) {
                var q = nodes[UnityEngine.Random.Range(1, nodes.Count)]; // 兄弟になるのは、根以外
                var s = nodes[UnityEngine.Random.Range(1, nodes.Count)]; // 兄弟になることは、すでに別の兄弟を持っていても構わない
                q.Detach(); // 複数の親を出来ないように子は一度外す
                q.Parent.IsNull();
                q.IsRoot.IsTrue();
                if (r % 2 == 0) {
                    if (s.InsertBack(q)) {
                        s.NextSibling.Is(q);
                        q.PrevSibling.Is(s);
                    }
                } else {
                    if (s.InsertFront(q)) {
                        s.PrevSibling.Is(q);
                        q.NextSibling.Is(s);
                    }
                }
            }

            // 構築できた根付き木を走査して色々テスト

            for (int i = 1; i < nodes.Count; i++) {
                // ルートを制御
                if (nodes[i].IsRoot) {
                    // Nodes still left as roots are hung under node 0, so every node ends up in
                    // one tree whose root is nodes[0].
                    root.PushBack(nodes[i]);
                }
            }
            foreach (var n in nodes) {
                // ルート属性を調べる
                if (n.index == 0) {
                    // Levels are checked against the parent: 0 for the root and the parent's level
                    // plus 1 for every other node.
                    n.IsRoot.IsTrue();
                    n.Level.Is(0);
                } else {
                    n.IsRoot.IsFalse();
                    n.Level.Is(n.Parent.Level + 1);
                }
                n.Root.Is(root);
                n.IsLeaf.Is(n.Children.Count() == 0);
                // Following Next from the last leaf of n's subtree must leave that subtree.
                n.Contains(n.LastLeaf.Next).IsFalse();

                // Enumerating a node yields nodes of its own subtree, and Contains must accept
                // each of them.
                foreach (var d in n) {
                    n.Contains(d).IsTrue();
                }
                foreach (var c in n.Children) {
                    c.Parent.Is(n);
                    n.Contains(c).IsTrue();
                }
                // Every node enumerated as a sibling of n must have the same parent as n.
                foreach (var c in n.Siblings) {
                    n.Parent.Is(c.Parent);
                }
            }

            // 深さ優先探索の列挙ができることの確認
            root.Tree.Count().Is(nodes.Count());
            // 幅優先探索の列挙ができることの確認
            root.BfsTree.Count().Is(nodes.Count());
            // 幅優先探索が深さ優先探索より先に列挙する順序が保たれていることの確認
            foreach (var n in root) {
                // Depth-first enumeration marks every node 1. The breadth-first pass then requires
                // each node it visits to still hold 1 before setting it to 2, so no node is
                // visited twice, and node levels must never decrease along the way.
                n.value = 1; // 確認用の値を更新ておく
            }
            int maxLevel = 0;
            foreach (var n in root.BfsTree) {
                n.value.Is(1);
                n.value = 2; // 確認用の値を更新ておく
                Assert.IsTrue(maxLevel <= n.Level);
                maxLevel = Mathf.Max(maxLevel, n.Level);
            }
            // Every node holding 2 shows the breadth-first pass reached all 256 nodes. Afterwards
            // root.Clear() must leave the root with no children.
            foreach (var n in nodes) {
                // 更新されているはず
                n.value.Is(2);
            }

            // 全削除してみる
            root.Clear();
            // rootからアクセスできなくなっていること
            root.Children.Count().Is(0);
        }

        // end of UtilityTest
    }
#endregion
}
