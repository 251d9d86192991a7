using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;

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
            public Int2 Position;
            /// <summary>Drawn as a hidden way until it is found.</summary>
            public bool hide;
        }

        /// <summary>A way between two points.</summary>
        [Serializable]
        public class EdgeData
        {
            /// <summary>Index of a node in NodeList; the way runs both ways.</summary>
            public int from;
            public int to;
            public bool hide;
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
            public BattleMapEventSubType eventSubType;
            /// <summary>Index of the node in NodeList that the event stands on.</summary>
            public int node;
            /// <summary>Where the node of the event lies.</summary>
            public Int2 Position;
            public string spotKey;
            public string resourceId;
            public string iconResourceId;
            public string balloonResourceId;
            public string completedResourceId;

            public BattleMapEventType EventType => eventType;
            public string SpotKey => spotKey;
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
