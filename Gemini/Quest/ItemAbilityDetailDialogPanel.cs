/*
 * Lays out the item detail panel inside ItemAbilityDetailDialog, with item name, description and
 * icon above a scrolling list of ability icons. OnPanelDeploy scales the panel on wide screens,
 * wires the close button to the parent dialog and creates the icon list. SetItem and
 * SetAbilityList fill that list afterwards, so both need the deploy to have finished. Clicking an
 * ability's detail opens a separate UnitDetailAbilityInfoDialogPanel for that one ability, which
 * undeploys itself when closed.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Utility;
using Gemini.Resource.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Quest
{
    public class ItemAbilityDetailDialogPanel : DialogPanelBase<ItemAbilityDetailDialog, ItemAbilityDetailDialog.ShowParameter>
    {
        /// <summary>
        /// Parent transform for the item icon that SetItem creates.
        /// </summary>
        [SerializeField] GameObject atemArea;
        [SerializeField] Text itemName;
        [SerializeField] Text itemDetail;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button selectButton;

        [SerializeField] private UnitDetailAbilityInfoDialogPanel unitDetailAbilityInfoDialogPanelPrefab;
        
        public override bool UseDialogFrame
        {
            get { return true; }
        }

        public Button SelectButton {
            get { return selectButton; }
        }

        private AbilityIconList _iconList;

        public AbilityIconList AbilityIconList
        {
            get { return _iconList; }
        }

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9)) {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            // Only the direct parent is searched, so the panel must sit directly under the
            // ItemAbilityDetailDialog. Otherwise GetComponent returns null and the close click
            // throws.
            var dialog = gameObject.transform.parent.GetComponent<ItemAbilityDetailDialog>();

            closeButton.OnClick(button => dialog.Hide());
            
            var listLayoutOption = new ListLayoutOption
            {
                Width = 513,
                MarginTop = 210,
                MarginLeft = 50,
                MarginBottom = 115,
                SpacingScrollbarForSide = 12,
            };
            _iconList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployAbilityIconList(this, listLayoutOption);
            // Shown while no icons have been added, as for ingredients or for an item whose
            // service returns no abilities.
            _iconList.SetEmptyText("このアイテムの持つアビリティはありません");
            _iconList.IsShort = true;
        }

        /// <summary>
        /// Collects every icon SetAbilityList adds; nothing in this class removes them.
        /// </summary>
        private List<AbilityIcon> abilityInstanceList = new List<AbilityIcon>();

        public void SetItem(BaseItemEntity item)
        {
            switch (item.ItemType)
            {
                case GeServerAgent.Model.Entity.Define.ItemType.Accessory:
                    Title = "製作詳細";
                    break;
                case GeServerAgent.Model.Entity.Define.ItemType.Dish:
                    Title = "料理詳細";
                    break;
                // Ingredients and every other type fall back to the generic title.
                default:
                    Title = "詳細";
                    break;
            }
            itemName.text = item.Name;
            itemDetail.text = item.Description;

            // The icon is created under atemArea, and its long-click response is switched off on
            // the next lines.
            var itemIcon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(atemArea.transform, item, false, true);
            itemIcon.SetLimitedDate(item.StartAt, item.EndAt);
            itemIcon.IsLongClickable = false;
        }
        

        protected override void OnPanelUndeploy() {
            // After undeploy the list reference is gone, so SetAbilityList would throw until the
            // panel is deployed again.
            _iconList = null;
        }

        public void SetAbilityList(GeServerAgent.Model.Entity.ViewModel.Ability.AbilityEntity ability)
        {
            // Relies on _iconList from OnPanelDeploy. The icon returned by AddIcon is the same one
            // that Last() returns on the next line.
            abilityInstanceList.Add(_iconList.AddIcon(ability));
            // Each click deploys a new info panel under this panel's transform, filled from the
            // ability captured for this icon. Its close handler undeploys that same instance.
            abilityInstanceList.Last().detailClick = new Action(async () => {
                var panel = await unitDetailAbilityInfoDialogPanelPrefab.Deploy<UnitDetailAbilityInfoDialogPanel>(
                    unitDetailAbilityInfoDialogPanelPrefab, this, new LayoutOption(), transform);
                panel.AddAbilityDescriptionText(ability);
                panel.Bind();
                panel.OnClickClose = () =>
                {
                    panel.Undeploy(true);
                };
            });
        }
    }
}
