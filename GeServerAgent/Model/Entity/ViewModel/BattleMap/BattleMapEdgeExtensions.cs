/*
 * Tells which way a battle map edge points by comparing the grid position of its end node with
 * that of its start node.
 */
using GeServerAgent.Utility;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>Which way an edge of a battle map runs on the grid (y grows upward).</summary>
    public static class BattleMapEdgeExtensions
    {
        /// <summary>
        /// Each test looks at one axis only, so an edge from (1,1) to (2,2) is both up and right,
        /// and a vertical edge is neither left nor right.
        /// </summary>
        public static bool IsUp(this Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge edge) => edge.To.Value.Position.y > edge.From.Value.Position.y;
        public static bool IsDown(this Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge edge) => edge.To.Value.Position.y < edge.From.Value.Position.y;
        public static bool IsRight(this Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge edge) => edge.To.Value.Position.x > edge.From.Value.Position.x;
        public static bool IsLeft(this Graph<BattleMapNodeValue, BattleMapEdgeValue>.IEdge edge) => edge.To.Value.Position.x < edge.From.Value.Position.x;
    }
}
