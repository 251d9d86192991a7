/*
 * Shows a preview of a unit's result after enhancement. MaterialInfo carries the base unit and its
 * selections into the panel. SelectedItem wraps a list entry and sorts it as unit, accessory,
 * guardian or material by the exact wrapper type. The panel reloads the base unit's icon and
 * preview texts each time the enhance panel emits OnShowUnitDetailPanel, or when a caller uses the
 * public Load. The preview covers projected level, experience, burst medal level and slot count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;

namespace Gemini
{
    public class MaterialInfo
    {
        // 選択したユニット達
        public IEnumerable<IEnhanceableEntity> SelectedEntities { get; }
        // 選択した材料ユニット達
        public Dictionary<long, int> SelectedMaterials { get; }
        // 強化対象ユニット
        public IEnhanceableEntity Base { get; }

        public MaterialInfo(IEnumerable<IEnhanceableEntity> selectedUnits, Dictionary<long, int> selectedMaterials, IEnhanceableEntity baseUnit)
        {
            SelectedEntities = selectedUnits;
            SelectedMaterials = selectedMaterials;
            Base = baseUnit;
        }
    }

    public struct SelectedItem
    {
        public IWrapListIconData Data { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// True only for a positive MaterialId whose Data is none of the three wrapper types, so
        /// null Data with a positive id counts as a material.
        /// </summary>
        public bool IsMaterial => MaterialId > 0 && !IsUnit && !IsAccessory && !IsGuardian;
        public long MaterialId { get; set; }
        public int Num { get; set; }
        public Rarity? ItemRarity { get; set; }
        public GameObject LeftDisplayGameObject { get; set; }
        /// <summary>
        /// This is an exact type comparison, so subclasses of the wrapper types do not match.
        /// </summary>
        public bool IsUnit => Data != null && Data.GetType() == typeof(WrapUnitListViewData);
        public bool IsAccessory => Data != null && Data.GetType() == typeof(WrapAccessoryListViewData);
        public bool IsGuardian => Data != null && Data.GetType() == typeof(WrapGuardianListViewData);

        public T Cast<T>() where T : IWrapListIconData
        {
            // Returns default, which is null for reference types, when Data's exact type differs;
            // a null Data throws at GetType.
            if (Data.GetType() == typeof(T))
            {
                return (T)Data;
            }

            return default(T);
        }
    }

    /// <summary>
    /// ユニットの強化画面
    /// </summary>
    public class PartyEnhanceUnitDialogUnitPanel : DialogPanelBase<PartyEnhanceUnitDialog, PartyEnhanceUnitDialog.ShowParameter>
    {
        [SerializeField] private Button closeButton;
        [SerializeField] private Text unitNameText;
        [SerializeField] private RectTransform unitIconParent;
        [SerializeField] private Slider expSlider;
        [SerializeField] private Image sliderFillImage;
        [SerializeField] private Text expText;
        [SerializeField] private Text nextExpText;
        [SerializeField] private Text lvText;
        [SerializeField] private Text burstMedalLvText;
        [SerializeField] private Text slotCountText;
        private UnitEntity baseUnit;
        private List<UnitIcon> unitIcons = new List<UnitIcon>();

        // 選択したユニット達
        private List<IEnhanceableEntity> selectedUnits = new List<IEnhanceableEntity>();
        // 選択した材料達
        private Dictionary<long, int> selectedMaterials = new Dictionary<long, int>();
        private UnitIcon unitIcon;

        private int selectedAttribute;

        public override bool UseDialogFrame { get { return true; } }
        private int MaxSelectedCount { get { return 20; } }
        /// <summary>
        /// Counts selected units plus distinct material ids rather than quantities. For example, 18
        /// units and 2 material kinds reach the limit of 20.
        /// </summary>
        private bool HasMaxSelected { get { return selectedUnits.Count + selectedMaterials.Count >= MaxSelectedCount; } }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // On screens wider than the default aspect the panel is scaled down and moved to x
            // 910.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(910, 0);
            }
            var partyModel = this.SceneModel.FindModel<Party.PartyPageModel>();

            closeButton.OnClick(_ =>
            {
                partyModel.EnhancePanel.isPanel.Value = false;
                partyModel.EnhancePanel.CloseDialog();
            });

            // 詳細表示
            partyModel.EnhancePanel.OnShowUnitDetailPanel
            .Subscribe(info =>
            {
                // 強化対象ユニット
                this.baseUnit = (UnitEntity)info.Base;
                // 合成対象ユニット
                selectedUnits = info.SelectedEntities.ToList();
                // 強化素材
                selectedMaterials = info.SelectedMaterials;
                // Load rebuilds the icon and preview, then hands the new icon to
                // OnChangeUnitParameter.
                Load(baseUnit).OnChangeUnitParameter(partyModel);
            }).AddTo(this);

            _dialogFrame.ShowWindowFrame();
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }

        private UnitIcon Load(UnitEntity baseUnit)
        {
            this.baseUnit = baseUnit;
            unitNameText.text = baseUnit.UnitName;
            // The previous icon is destroyed first so the parent holds a single unit icon.
            if (unitIcon != null)
                UnityEngine.Object.Destroy(unitIcon.gameObject);
            unitIcon = UnitIcon.GetInstance(baseUnit, unitIconParent, true, true);
            UpdateLevelUpText();
            return unitIcon;
        }

        public void Load(UnitEntity baseUnit, List<IEnhanceableEntity> selectedUnits, Dictionary<long, int> selectedMaterials)
        {
            this.baseUnit = baseUnit;
            this.selectedUnits = selectedUnits;
            // The list and dictionary are stored by reference, not copied.
            this.selectedMaterials = selectedMaterials;

            Load(baseUnit);
        }

        /// <summary>
        /// レベルアップ後のレべルと必要経験値表示
        /// </summary>
        private void UpdateLevelUpText()
        {
            int exp = 0;
            if (baseUnit != null)
                exp = (int)baseUnit.Exp;
            // Projected experience is the current experience plus what the selected units and
            // materials grant, and the projected level is derived from that total.
            int levelUpExp = exp + EnhanceUnitService.Instance.GetAcquiredExp(baseUnit, selectedUnits, selectedMaterials);
            int levelUpLevel = EnhanceUnitService.Instance.GetLevel(baseUnit, levelUpExp);
            var maxLevel = EnhanceUnitService.Instance.GetMaxLevel(baseUnit);
            var levelUpNecessaryExp = EnhanceUnitService.Instance.GetNecessaryExp(levelUpLevel, baseUnit.ExpTableType);
            var levelUpMaxNecessaryExp = EnhanceUnitService.Instance.GetNecessaryExp(levelUpLevel + 1, baseUnit.ExpTableType);
            // At or above the maximum level, the bar turns red and the remaining-experience text
            // shows a dash.
            if (levelUpLevel >= maxLevel)
            {
                sliderFillImage.color = new Color(1f, 0f, 0f);
                nextExpText.text = "－";
            }
            else
            {
                sliderFillImage.color = new Color(1f, 1f, 1f);
                nextExpText.text = (levelUpMaxNecessaryExp - levelUpExp).ToString();
            }
            // The numerator simplifies to levelUpExp minus levelUpNecessaryExp, so the bar shows
            // progress within the projected level. For example, thresholds 1000 and 1500 with 1200
            // experience give (500 - 300) / 500 = 0.4.
            expSlider.value = (float)(levelUpMaxNecessaryExp - levelUpNecessaryExp - (levelUpMaxNecessaryExp - levelUpExp)) / (float)(levelUpMaxNecessaryExp - levelUpNecessaryExp);
            expText.text = levelUpExp.ToString();
            lvText.text = $"{baseUnit.Level} → <color=yellow>{levelUpLevel}</color>/{maxLevel}";
            // Only selected units with the same UnitId as the base add their burst medal levels.
            // Every selected entity is cast to UnitEntity, so any other type throws
            // InvalidCastException.
            var plusBurstMedalLv = selectedUnits.FindAll(unit => ((UnitEntity)unit).UnitId == baseUnit.UnitId).Sum(unit => (int)((UnitEntity)unit).BurstMedalLevel);
            // Example: base level 2 plus two duplicates of level 1 gives 4, capped at
            // MaxBurstMedalLevel. The slot count gets the same increase, capped at 5.
            var burstMedalLv = Mathf.Clamp((int)baseUnit.BurstMedalLevel + plusBurstMedalLv, 0, UnitEntity.MaxBurstMedalLevel);
            var slotCount = Mathf.Clamp((int)baseUnit.SlotCount + plusBurstMedalLv, 0, 5);
            burstMedalLvText.text = $"{baseUnit.BurstMedalLevel}/{UnitEntity.MaxBurstMedalLevel} → <color=yellow>{burstMedalLv}</color>/{UnitEntity.MaxBurstMedalLevel}";
            slotCountText.text = $"{baseUnit.SlotCount}/{5} → <color=yellow>{slotCount}</color>/{5}";
        }
    }
}
