using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>A battle map (master data): its routes and the spots along each.</summary>
    public class BattleMapEntity
    {
        /// <summary>Loads the details of a stage's spots (the enemies and treasures that may drop items); set by the service that owns them.</summary>
        public static Func<QuestType, long, IEnumerable<Spot>, Task> SpotInfoLoader { get; set; }

        public long BattleMapId { get; set; }
        public List<Route> Routes { get; set; } = new List<Route>();

        /// <summary>The routes the stage information lists: those with at least one spot, by number.</summary>
        public IEnumerable<Route> RoutesForStageInfo => (Routes ?? new List<Route>()).Where(r => r.Spots.Count > 0).OrderBy(r => r.Number);

        /// <summary>Has the details of every spot of the map loaded for the stage.</summary>
        public async Task SyncMapSpotInfo(QuestType questType, long stageId)
        {
            if (SpotInfoLoader == null || Routes == null) return;
            var spots = Routes.SelectMany(r => r.Spots).GroupBy(s => s.SpotKey).Select(g => g.First()).ToList();
            await SpotInfoLoader(questType, stageId, spots);
        }

        /// <summary>A route of the map, numbered from 1.</summary>
        public class Route
        {
            public int Number { get; set; }
            public string Name { get; set; }
            public BattleMapRouteType RouteType { get; set; }
            public List<Spot> Spots { get; set; } = new List<Spot>();
        }

        /// <summary>A spot along a route and the kind of event at it.</summary>
        public class Spot
        {
            public string SpotKey { get; set; }
            public BattleMapEventType EventType { get; set; }
        }
    }
}
