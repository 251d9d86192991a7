/*
 * Keeps key-value pairs with a per-entry size and evicts the least recently used entries once the
 * summed size exceeds the capacity. A dictionary gives lookup by key, and a doubly linked list of
 * the same nodes orders them from most recently used at the head to least at the tail. Add and
 * TryGetValue move the touched node to the head; only Add evicts, popping from the tail.
 */
using System;
using System.Collections.Generic;

namespace Gemini
{
    // キャッシュテーブルを表すクラス
    // LRU(Least Recently Used)アルゴリズムで管理
    public class ObjectCache<KeyType, ValueType>
    {
        Dictionary<KeyType, Node> _map = new Dictionary<KeyType, Node>();
        Node _lruHead;
        Node _lruTail;

        // 初期化。
        // @param capacity  キャッシュテーブルのキャパシティ(ノードサイズの合計)
        public ObjectCache(int capacity = 0)
        {
            // A capacity of 0 or less disables eviction, since Add only trims when Capacity is
            // positive.
            Capacity = capacity;
            Size = 0;
        }

        // キャパシティを取得
        public int Capacity { get; private set; }

        // 現在の使用済みサイズを取得
        public int Size { get; private set; }

        // TailのノードをListからPopする
        void Pop()
        {
            if(_lruTail == null) return;
        
            // _mapからも削除
            _map.Remove(_lruTail.key);
            Size -= _lruTail.size;
            // The value is reset so the dropped node no longer holds it.
            _lruTail.value = default(ValueType);

            // Headだけだったら消して終わる
            if(_lruTail == _lruHead) {
                _lruTail = _lruHead = null;
                return;
            }

            // Tailからpopする
            _lruTail = _lruTail.prev;
            _lruTail.next = null;
        }

        // Listの先頭にnodeを追加する
        void Push(Node node)
        {
            if(node == null || node == _lruHead) return;

            // 要素0の時はHead,Tailを更新して終わる
            if(_lruHead == null) {
                _lruHead = _lruTail = node;
                node.prev = null;
                node.next = null;
                return;
            }

            // 末尾のノードを更新
            if(_lruTail == node)
                _lruTail = node.prev;

            // 対象のノードを切り離す
            if(node.prev != null)
                node.prev.next = node.next;
            if(node.next != null)
                node.next.prev = node.prev;

            // 先頭へ
            node.prev = null;
            node.next = _lruHead;
            _lruHead.prev = node;
            _lruHead = node;
        }

        // 値を設定する
        // 既にkeyに対応する値が存在する場合は先頭に持ち上げる
        // sizeは各キーに対応する値の大きさを指定する
        // 要素の値の総和がキャパシティを超えている場合、
        // 末尾からPopされる
        public void Add(KeyType key, ValueType value, int size = 1)
        {
            Node node = null;

            if (_map.TryGetValue(key, out node)){
                // 古い値のサイズを差し引く
                Size -= node.size;
                node.value = value;
                node.size = size;
            } else {
                node = new Node(key, value, size);
                _map.Add(key,  node);
            }

            // 次のサイズを足し込んでから押し出す
            // それにより楽観的なサイズ指定を行ったときに
            // 溢れかえることを防ぐ
            Size += size;
            Push(node);

            // キャパシティが有限な場合、溢れかえった要素を削る
            if (Capacity > 0)
            {
                // The new node is at the head, so older entries go first, but if its own size
                // exceeds the capacity it is popped as well: with capacity 3, A(1) and B(1),
                // adding C(2) pops A only, and then adding D(5) pops B, C and D, leaving the cache
                // empty.
                while (Size > Capacity)
                {
                    Pop();
                }
            }
        }

        public bool TryGetValue(KeyType key, out ValueType value)
        {
            Node node = null;
            if(_map.TryGetValue(key, out node)){
                // アクセスしたので先頭へ
                Push(node);
                value =  node.value;
                return true;
            }
            value = default(ValueType);
            return false;
        }

        // 格納した要素をクリアする
        public void Clear()
        {
            // Each node's value is reset before the nodes are dropped.
            foreach(var v in _map.Values) {
                // value型のdef値を代入
                v.value = default(ValueType);
            }
            _map.Clear();
            Size = 0;
            _lruHead = _lruTail = null;
        }

        // 検算を行う
        void Assert(Node head)
        {
            if(_map.Count == 0 ) return;

            Node node = _lruHead;
            var i = 0;
            while (node != null) {
                node = node.next;
                ++i;
                if(i > _map.Count) {
                    break;
                }
            }
        }

        // Doublelinkなノードを表されるクラス
        class Node
        {
            public KeyType key { get; private set; }
            public ValueType value { get; set; }
            public int size { get; set; }

            public Node prev { get; set; }
            public Node next { get; set; }

            public Node(KeyType key, ValueType value, int size)
            {
                this.key = key;
                this.value = value;
                this.size = size;
            }
        }
    };
}
