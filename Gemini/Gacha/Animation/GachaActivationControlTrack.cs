/*
 * Timeline control hook that shows every direct child of this GameObject while the control clip is
 * active and hides them all when it stops.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Gemini.Gacha.Animation
{
    public class GachaActivationControlTrack : MonoBehaviour, ITimeControl
    {
        public void OnControlTimeStart()
        {
            foreach(Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }
        }

        public void OnControlTimeStop()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        }

        public void SetTime(double time)
        {
        }

    }
}
