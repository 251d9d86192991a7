/*
 * Defines an asset, creatable from the "Gemini/AedDefaultHitSe" menu, that holds one serialized
 * sound entry for each of six element types. `GetSe` maps a `Type` value to the matching entry.
 */
using System;
using UnityEngine;

namespace Gemini
{
    [CreateAssetMenu(menuName = "Gemini/AedDefaultHitSe")]
    public class AedDefaultHitSe : ScriptableObject
    {
        /// <summary>
        /// One sound entry: a clip and a path string, both read-only from code and set in the
        /// inspector.
        /// </summary>
        [Serializable]
        public class Se
        {
            [SerializeField] AudioClip clip;
            [SerializeField] string path;
            public AudioClip Clip { get { return clip; } }
            public string Path { get { return path; } }
        }

        public enum Type
        {
            Fire,
            Water,
            Wind,
            Earth,
            Light,
            Dark,
        }

        [SerializeField] Se fire;
        [SerializeField] Se water;
        [SerializeField] Se wind;
        [SerializeField] Se earth;
        [SerializeField] Se light;
        [SerializeField] Se dark;

        public Se Fire { get { return fire; } }
        public Se Water { get { return water; } }
        public Se Wind { get { return wind; } }
        public Se Earth { get { return earth; } }
        public Se Light { get { return light; } }
        public Se Dark { get { return dark; } }
        /// <summary>
        /// Returns the entry for the element type. Any value outside the six named members returns
        /// null, and so can an entry left unassigned.
        /// </summary>
        public Se GetSe(Type type)
        {
            switch(type)
            {
                case Type.Fire:
                    return Fire;
                case Type.Water:
                    return Water;
                case Type.Wind:
                    return Wind;
                case Type.Earth:
                    return Earth;
                case Type.Light:
                    return Light;
                case Type.Dark:
                    return Dark;
                default:
                    return null;
            }
        }
    }
}
