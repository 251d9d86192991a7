/*
 * Plain holder pairing a map position with an optionally attached GameObject.
 */
using UnityEngine;

namespace Gemini {
    public class HeadQuarterOpenSpace {
        public HeadQuarterOpenSpace(Vector2 position) {
            this.position = position;
        }

        public Vector2 position;
        public GameObject gameObject;
    }
}
