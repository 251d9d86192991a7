/*
 * Summarises what the next limit break of a unit would give and cost: icon, name, gold price,
 * level cap and slot count before and after, and warnings for missing level, gold or items.
 * Refresh can be called repeatedly. It reads the page's PartyPageModel, the LimitBreakService and
 * the money model, and disposes the previous icon and detail-button subscription before creating
 * new ones. OnChangeUnit is raised after the detail button asks the limit-break model to refresh
 * with the shown unit.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using ServerProvider = GeServerAgent.ServerProvider;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini.Party
{
    public class LimitBreakDetailPanel : DeployableComponentBase
    {
        [SerializeField] private RectTransform icon = null;
        [SerializeField] private Text nameText = null;
        [SerializeField] private Text goldText = null;
        [SerializeField] private Text levelText = null;
        [SerializeField] private Text slotText = null;
        [SerializeField] private Text itemText = null;
        [SerializeField] private Text shortageLv = null;
        [SerializeField] private Text shortageGold = null;
        [SerializeField] private Button detailButton = null;

        private UnitIcon unitIcon;
        public Action OnChangeUnit;
        
        public override bool UseFrameWindow => true;
        private CompositeDisposable disposable = null;
        
        /// <summary>
        /// On screens wider than the default aspect, the panel is scaled and moved to the fixed
        /// position (190, 50).
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(gameObject, pos: new Vector2(190, 50));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The item-shortage text is shown only when state is false, meaning the items are not
        /// enough.
        /// </summary>
        public void SwitchItemTextState(bool state)
        {
            itemText.gameObject.SetActive(!state);
        }
        
        public void Refresh(UnitEntity unitEntity, bool isItemEnough)
        {
            var partyModel = SceneModel.FindModel<PartyPageModel>();
            var breakedUncapEntity = LimitBreakService.Instance.GetBreakedUncapEntity(unitEntity);

            unitIcon?.Dispose();
            unitIcon = UnitIcon.GetInstance(unitEntity, icon, true);
            nameText.text = unitEntity.UnitName;
            goldText.text = breakedUncapEntity.Gold.ToString();
            // The new cap is looked up for the uncap count plus one. For example, a max level of
            // 40 with a cap of 50 at the next count prints "40→50".
            var maxLevel = EnhanceUnitService.Instance.GetMaxLevel(unitEntity.Rarity, unitEntity.UncapCount + 1);
            levelText.text = $"{unitEntity.MaxLevel}→{maxLevel}";
            // Slot count rises by one, clamped to the range 1..4: 2 shows "2→3/4", while 4 stays
            // "4→4/4".
            slotText.text = $"{unitEntity.SlotCount}→{Mathf.Clamp(unitEntity.SlotCount + 1, 1, 4)}/4";
            SwitchGoldText(ServerProvider.Model.Money.GetMoneyEntity().Gold >= breakedUncapEntity.Gold);
            // The level-shortage label appears whenever the service reports the unit's level as
            // not filled.
            shortageLv.gameObject.SetActive(!LimitBreakService.Instance.IsFillLevel(unitEntity));
            SwitchItemTextState(isItemEnough);
            // Replacing the CompositeDisposable drops the old click subscription, so repeated
            // Refresh calls do not stack handlers on detailButton.
            disposable?.Dispose();
            disposable = new CompositeDisposable();

            detailButton.OnClickDisposables((Button button) =>
            {
                partyModel.LimitBreakPanel.RefreshUnits(unitEntity);
                OnChangeUnit?.Invoke();
            }, disposable);
        }

        /// <summary>
        /// When gold is short, the text turns red with white outlines and the shortage label
        /// appears. Otherwise the text is white with dark blue outlines. Every Outline on goldText
        /// is recoloured.
        /// </summary>
        private void SwitchGoldText(bool isEnough)
        {
            shortageGold.gameObject.SetActive(!isEnough);
            var components = goldText.GetComponents<Outline>();
            if (!isEnough)
            {
                goldText.color = Color.red;
                foreach (var outline in components)
                {
                    outline.effectColor = Color.white;
                }
            }
            else
            {
                Color blue = new Color(0.051f, 0.102f, 0.431f, 1);
                goldText.color = Color.white;
                foreach (var outline in components)
                {
                    outline.effectColor = blue;
                }
            }
        }
        
        public override void OnUndeploy()
        {
        }
    }
}
