/*
 * On Awake, moves this object's Canvas, if it has one, into the sorting layer named by
 * SortingLayerName; changing the field afterwards has no effect.
 */
using UnityEngine;

namespace Gemini
{
    public class DropDownSortingLayer : MonoBehaviour
    {
        public string SortingLayerName = "Dialog";

        private void Awake()
        {
            Canvas canvas = GetComponent<Canvas>();

            if (canvas != null)
            {
                canvas.sortingLayerName = SortingLayerName;
            }
        }
    }
}
