/*
 * Spawns a fresh copy of the item template under this object on each call and runs its display
 * coroutine on this component, so several hit and damage readouts can overlap; each copy destroys
 * itself when its animation ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Gemini.UI.Anim;

namespace Gemini
{
    public class BattleTotalNumberImage : MonoBehaviour
    {
        [SerializeField] GameObject item;
        public void Show(BattleModel battle, int hitCount = 0, long totalCount = 0, bool IsUnitComand = false)
        {
            var itemObject = Instantiate(item, gameObject.transform);
            itemObject.SetActive(true);
            var itemComponent = itemObject.GetComponent<BattleTotalNumberImageItem>();
            StartCoroutine(itemComponent.Show(battle, hitCount: hitCount, totalCount: totalCount, IsUnitComand: IsUnitComand));
        }
    }
}
