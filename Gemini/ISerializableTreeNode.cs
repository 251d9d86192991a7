using System.Collections.Generic;

namespace Gemini {
    /// <summary>
    /// シリアライズ可能で、ツリー構造を持つ要素のためのインターフェース。
    /// われわれのツリー構造の特徴は、子要素が後天的に追加される時点では
    /// 親要素のインスタンスは存在しないので、Child から Parent の参照はできないが、
    /// 代わりに Parent から Child は参照できる、特殊な双方向リストであるということ。
    /// そのため、Child が親要素を MonoBehavior などから参照するには、
    /// GeNodeObjectProvider による取得戦略を採用することを勧める。
    /// また、親あるいは子が存在しないときは -1 を代わりに用いる流儀である。
    /// </summary>
    public interface ISerializableTreeNode {
        /// <summary>
        /// このオブジェクトのノード番号。
        /// </summary>
        int Index { get; }

        /// <summary>
        /// 親ノードの番号。
        /// 存在しないときは -1。
        /// </summary>
        int Parent { get; }

        /// <summary>
        /// 親要素が存在するか。
        /// </summary>
        bool HasParent { get; }

        /// <summary>
        /// 子要素が存在するか。
        /// </summary>
        bool HasChild { get; }

        /// <summary>
        /// 子要素番号を走査するための列挙子
        /// </summary>
        IEnumerable<int> Children { get; }
    }
}
