/*
 * Fills a scroll view with one bonus row per temple place of the given headquarters, placing each
 * row under the scroll content; each call appends rows without removing earlier ones.
 */
using GeServerAgent.Model.Service;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class HeadQuarterParameterBonusListComponent : MonoBehaviour
    {
        [SerializeField]
        ScrollRect scroll;
        [SerializeField]
        HeadQuarterParameterBonusListItem itemPrefab;

        public void Initialize(HeadQuarterModel hq)
        {
            foreach (var p in hq.Places.Where(p => p.IsTemple))
            {
                var newItem = Instantiate(itemPrefab, scroll.content);
                newItem.Initialize(p);
            }
        }
    }
}
