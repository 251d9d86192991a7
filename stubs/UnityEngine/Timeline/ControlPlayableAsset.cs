// Stand-in for Unity's Timeline package (UnityEngine.Timeline): plain behaviour, nothing is played.
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>A control clip's asset: the scene object it drives, by exposed name.</summary>
    public class ControlPlayableAsset : PlayableAsset
    {
        public ExposedReference<GameObject> sourceGameObject;
        public GameObject prefabGameObject;
    }
}
