/*
 * Fills one route entry of a stage info dialog with a main icon, optional enemy base, frame and
 * boss decorations, and a grid of reward item icons. SetIcon hides every decoration, while
 * SetEnemyIcon picks base and frame sprites by squad type. SetItemIcons rebuilds the grid on each
 * call and shows the empty label when there are no items.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleMapRouteItemComponent : MonoBehaviour
    {
        [SerializeField] private Image iconBase;
        [SerializeField] private Image Icon;
        [SerializeField] private Image iconFrame;
        [SerializeField] private Image bossIcon;
        [SerializeField] private GameObject GridRoot;
        [SerializeField] private Text EmptyText;
        [SerializeField] private Sprite[] baseSprites;
        [SerializeField] private Sprite[] frameSprites;

        public void SetIcon(Sprite icon)
        {
            Icon.sprite = icon;
            iconBase.gameObject.SetActive(false);
            iconFrame.gameObject.SetActive(false);
            bossIcon.gameObject.SetActive(false);
        }

        public void SetEnemyIcon(Sprite icon, EnemySquadType squadType, BattleMapEnemyType enemyType)
        {
            Icon.sprite = icon;
            // The squad type's integer value indexes both arrays, so each needs an entry for every
            // value used; a value past the array end throws IndexOutOfRangeException.
            iconBase.sprite = baseSprites[(int)squadType];
            iconFrame.sprite = frameSprites[(int)squadType];
            iconBase.gameObject.SetActive(true);
            iconFrame.gameObject.SetActive(true);
            // The boss marker shows for any enemy type other than None.
            bossIcon.gameObject.SetActive(enemyType != BattleMapEnemyType.None);
        }

        public void SetItemIcons(IList<StageInfoDialogPanel.Route.Item> items, bool isBattleMap)
        {
            // Unity's Destroy is deferred until later in the frame, so the old children are still
            // under GridRoot while the new icons are added.
            foreach (Transform child in GridRoot.transform)
            {
                Destroy(child.gameObject);
            }

            if (items.Any())
            {
                EmptyText.gameObject.SetActive(false);

                foreach (var item in items)
                {
                    var entity = item.Entity.Item;
                    var icon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(
                        GridRoot.transform, entity);
                    icon.SetLimitedDate(entity.StartAt, entity.EndAt);
                    // Inside the battle map a click does nothing. Elsewhere it deploys an item
                    // place detail dialog under the nearest parent
                    // BattleMapRouteItemContentDialogPanel and shows the clicked item.
                    icon.OnClick = async _item =>
                    {
                        if (isBattleMap)
                            return;
                        var detail =
                            await SingletonMonoBehaviour<DialogPrefabCache>.Instance
                                .DeployItemPlaceDetailDialog(
                                    GetComponentInParent<BattleMapRouteItemContentDialogPanel>(), null);
                        var parameter = new ItemPlaceDetailDialog.ShowParameter()
                        {
                            Item = _item
                        };
                        detail.Show(parameter);
                    };
                }
            }
            else
            {
                EmptyText.gameObject.SetActive(true);
            }
        }
    }
}
