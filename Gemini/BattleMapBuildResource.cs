/*
 * Holds the sprites, object-count ranges and axis vectors used to lay out a battle map, and turns
 * grid coordinates into world positions. Node positions come from two 2D unit vectors, with depth
 * taken from y − x. Positions inside a node, edge positions and edge sprite choice all build on
 * that node mapping. ResetSpriteSettings swaps both object sprite lists for copies whose pivot
 * sits at the bottom centre.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini
{
    [CreateAssetMenu(menuName = "Gemini/BattleMapBuildResource")]
    public class BattleMapBuildResource : ScriptableObject
    {
        [SerializeField] private Sprite nodeSprite;
        [SerializeField] private Sprite vEdgeSprite;
        [SerializeField] private Sprite hEdgeSprite;

        [SerializeField] private List<Sprite> smallObjectSprites;
        [SerializeField] private List<Sprite> bigObjectSprites;
        public int SmallObjectCountMin = 2;
        public int SmallObjectCountMax = 5;
        public int BigObjectCountMin = 3;
        public int BigObjectCountMax = 5;

        [SerializeField] private Vector2 nodeUnitX;
        [SerializeField] private Vector2 nodeUnitY;
        [SerializeField] private Vector3 edgeUnitH;
        [SerializeField] private Vector3 edgeUnitV;

        [SerializeField] private Vector2 nodeCenter;

        public Vector3 GetNodePosition(float x, float y)
        {
            // Depth is y − x along Vector3.forward, so node (2, 1) lands at 2·nodeUnitX +
            // nodeUnitY with z = −1, and each grid step changes z by one.
            return (Vector3)(x * nodeUnitX + y * nodeUnitY) + (y - x) * Vector3.forward;
        }

        public Vector3 GetNodePosition(Vector2 p) => GetNodePosition(p.x, p.y);

        public Vector3 GetLocalPositionOnNode(float x, float y)
        {
            // The local point is shifted by the fixed (0.07, −0.06), offset by nodeCenter and
            // scaled by 0.32, then sent through the node mapping, so it also gets its own z term;
            // with nodeCenter (0, 0) and local (0, 0) this maps grid point (0.0224, −0.0192).
            return GetNodePosition(((nodeCenter + new Vector2(x + 0.07f, y - 0.06f)) * 0.32f));
        }

        public Vector3 GetLocalPositionOnNode(Vector2 p) => GetLocalPositionOnNode(p.x, p.y);

        public Vector3 GetPositionOnNode(Vector2 world, Vector2 local)
        {
            var nodePosition = GetNodePosition(world);
            var localPosition = GetLocalPositionOnNode(local);
            return nodePosition + localPosition;
        }

        public Sprite NodeSprite => nodeSprite;

        public Vector3 GetEdgePosition(Vector2 edgeBegin, Vector2 edgeEnd)
        {
            var diff = edgeEnd - edgeBegin;

            // Uses the begin node only when the edge runs toward non-negative x and y; otherwise
            // it uses the end node, so an edge from (3, 1) to (2, 1) is placed from node (2, 1).
            var nodePos = diff.x >= 0 && diff.y >= 0 ? edgeBegin : edgeEnd;
            
            var pos = GetNodePosition(nodePos);
            // Edges whose x does not change get z + 0.6, and all others get z − 0.1.
            pos.z += diff.x == 0 ? 0.6f : -0.1f;
            return pos;
        }

        public IEnumerable<Sprite> SmallObjectSprites => smallObjectSprites;

        public IEnumerable<Sprite> BigObjectSprites => bigObjectSprites;

        public Sprite GetEdgeSprite(Vector2 from, Vector2 to)
        {
            // Any change in x picks the horizontal sprite; everything else, including a
            // zero-length edge, gets the vertical one.
            if ((to - from).x != 0)
                return hEdgeSprite;

            return vEdgeSprite;
        }
        public void ResetSpriteSettings()
        {
            var pivot = new Vector2(0.5f , 0);
            // Sprite.Create builds new sprite objects with pivot (0.5, 0) in rect-relative units
            // and no extrusion, and the lists are replaced by these copies.
            smallObjectSprites = smallObjectSprites
                .Select( s => Sprite.Create(s.texture , s.rect , pivot , s.pixelsPerUnit , 0 , SpriteMeshType.Tight , s.border)).ToList();
            bigObjectSprites = bigObjectSprites
                .Select( s => Sprite.Create(s.texture , s.rect , pivot , s.pixelsPerUnit , 0 , SpriteMeshType.Tight , s.border)).ToList();
        }
    }
}
