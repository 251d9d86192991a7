// Stand-in for Unity's layers and sorting layers: the project's layer settings are not here, so a
// layer name that is not one of Unity's built-in layers gets the next free user layer when first
// asked for, and keeps it; sorting layers likewise get ids in the order first asked for.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly List<string> s_Layers = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
        };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            var layer = s_Layers.IndexOf(layerName);
            if (layer >= 0) return layer;
            if (s_Layers.Count >= 32) return -1;
            s_Layers.Add(layerName);
            return s_Layers.Count - 1;
        }
    }

    public struct SortingLayer
    {
        static readonly List<string> s_Layers = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            if (!s_Layers.Contains(name)) s_Layers.Add(name);
            return s_Layers.IndexOf(name);
        }
    }
}
