using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>The layout of a battle map as the map editor keeps it: nodes, edges, events and lighting presets.</summary>
    [Serializable]
    public class BattleMapData
    {
        public List<NodeData> NodeList = new List<NodeData>();
        public List<EdgeData> EdgeList = new List<EdgeData>();
        public List<EventData> EventList = new List<EventData>();
        public List<EnvironmentData> EnvironmentList = new List<EnvironmentData>();

        /// <summary>A point of the map.</summary>
        [Serializable]
        public class NodeData
        {
        }

        /// <summary>A way between two points.</summary>
        [Serializable]
        public class EdgeData
        {
        }

        /// <summary>An event placed on the map.</summary>
        [Serializable]
        public class EventData
        {
            public EventData()
            {
            }

            public EventData(BattleMapEventType eventType)
            {
                this.eventType = eventType;
            }

            public BattleMapEventType eventType;
        }

        /// <summary>The lighting and colour grading of the map (the values of its environment shader).</summary>
        [Serializable]
        public class EnvironmentData
        {
            public float lighting;
            public float ambient;
            public float red;
            public float green;
            public float blue;
            public float alpha;
            public float gainR;
            public float gainG;
            public float gainB;
            public float h;
            public float s;
            public float v;
        }
    }
}
