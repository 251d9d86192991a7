/*
 * Shows what enhancing a guardian or accessory with the chosen materials would change: before and
 * after stats and the resulting plus value. On deploy it wires the close button and subscribes to
 * the party page model's OnShowNotUnitDetailPanel stream. Each event stores the material info,
 * then Load sets the name and starts a lazy load of the stand image. UpdateLevelUpText then asks
 * the guardian or accessory enhance service for the clamped plus value and the stats after
 * enhancement. The plus area switches between a "+current / +max" readout and a separate
 * reached-max label.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Service;
using Gemini.Config;
using Gemini.Party;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{

public class PartyEnhanceNotUnitDetailPanel : DialogPanelBase<PartyEnhanceUnitDialog, PartyEnhanceUnitDialog.ShowParameter>
{
    [SerializeField]       Button       closeButton;
    [SerializeField]       Text         nameText;
    [SerializeField]       RectTransform iconParent;
    [SerializeField]       Image        rarityIcon;							// レアリティアイコン
    [SerializeField]       RectTransform plusTextRoot;							// 強化プラス数テキストの親オブジェクト（プラス数が上限に達してるかどうかで表示切替をするためRectTransformにしてる)
    [SerializeField]       Text         plusValueText;							// 強化プラス数特テキスト
    [SerializeField]       Text         plusSlashLabel;						// 強化プラス数テキストの"/"記号部分
    [SerializeField]       Text         plusMaxText;							// 強化プラス数MAX時テキスト
    [SerializeField]       RectTransform reachPlusMaxTextRoot;					// プラス数が上限に達してるかどうかを表示するテキスト
    [SerializeField]       Text         hitPointText;
    [SerializeField]       Text         attackText;
    [SerializeField]       Text         defenseText;
    [SerializeField]       Text         activityText;
    [SerializeField]       Image        itemImage;

    /// <summary>
    /// Holds the last info from the stream. UpdateLevelUpText reads it, and the subscription always
    /// stores it before calling Load.
    /// </summary>
    private MaterialInfo info = null;
    public override bool UseDialogFrame => true;

    protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
        // On screens wider than the default aspect, the panel is scaled and moved to a fixed
        // anchored x of 910.
        if (ScreenUtil.ScreenIsWiderAspectThanDefault())
        {
            this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            this.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(910f, 0f);
        }

        var partyModel = this.SceneModel.FindModel<PartyPageModel>();

        // Closing both clears the isPanel flag and closes the enhance dialog.
        closeButton.OnClick(_ =>
        {
            partyModel.EnhancePanel.isPanel.Value = false;
            partyModel.EnhancePanel.CloseDialog();
        });

        // AddTo(this) ends the subscription when this component is destroyed.
        partyModel.EnhancePanel.OnShowNotUnitDetailPanel.Subscribe(info =>
        {
            this.info = info;
            Load(info.Base);
        }).AddTo(this);

        return Task.CompletedTask;
    }

    protected override void OnPanelUndeploy()
    {
    }

    private void Load(IEnhanceableEntity baseEntity)
    {
        nameText.text = baseEntity.GetName();
        // These are exact type checks, so a subclass of either entity matches neither branch and
        // the image keeps its previous state. The name and stats are still updated.
        if (baseEntity.GetType() == typeof(GuardianEntity))
        {
            GuardianEntity guardianEntity = baseEntity as GuardianEntity;
            // The image is hidden and cleared until the lazy load completes and its callback
            // re-shows it, so the previous entity's picture is never shown with the new name.
            itemImage.gameObject.SetActive(false);
            itemImage.sprite = null;
            itemImage.preserveAspect = true;
            GuardianStandTrimImageSetting.CreateInstance(guardianEntity.IconResourceId).LazyLoadTo(itemImage, true, (image) =>
            {
                this.itemImage.gameObject.SetActive(true);
            });
        }else if(baseEntity.GetType() == typeof(AccessoryEntity)){
            AccessoryEntity accessoryEntity = (AccessoryEntity) baseEntity;
            itemImage.gameObject.SetActive(false);
            itemImage.sprite = null;
            itemImage.preserveAspect = true;
            AccessoryStandImageSetting.CreateInstance(accessoryEntity.IconResourceId).LazyLoadTo(itemImage, true, (image) =>
            {
                this.itemImage.gameObject.SetActive(true);
            });
        }
        UpdateLevelUpText();
    }

    /// <summary>
    /// 強化するまえ→あと　のテキストを更新する
    /// </summary>
    private void UpdateLevelUpText()
    {
        // Snapshot of the selected materials, passed to the service calls below.
        List<IEnhanceableEntity> entities = info.SelectedEntities.ToList();

        EnhancedValueInfo enhancedValueInfo = null;
        // Any base that is not exactly a GuardianEntity takes the accessory path.
        if (info.Base.GetType() == typeof(GuardianEntity))
        {
            GuardianEntity guardianEntity = info.Base as GuardianEntity;
            enhancedValueInfo = GenerateGuardianEnhancedValueInfo(guardianEntity, entities);
        }
        else
        {
            AccessoryEntity accessoryEntity = info.Base as AccessoryEntity;
            enhancedValueInfo = GenerateAccessoryEnhancedValueInfo(accessoryEntity, entities);
        }

        SetPlusValueText(enhancedValueInfo);
        rarityIcon.sprite = enhancedValueInfo.Rarity.GetIcon();
        // For example, 1200 before and 1350 after renders "1200→" followed by 1350 in yellow rich
        // text. The other three stats use the same pattern.
        hitPointText.text = string.Format("{0}→ <color=yellow>{1}</color>", enhancedValueInfo.BeforeHitPoint, enhancedValueInfo.AfterHitPoint);
        attackText.text = string.Format("{0}→<color=yellow>{1}</color>", enhancedValueInfo.BeforeAttack, enhancedValueInfo.AfterAttack);
        defenseText.text = string.Format("{0}→<color=yellow>{1}</color>", enhancedValueInfo.BeforeDefense, enhancedValueInfo.AfterDefense);
        activityText.text = string.Format("{0}→<color=yellow>{1}</color>", enhancedValueInfo.BeforeActivity, enhancedValueInfo.AfterActivity);
    }

    private void SetPlusValueText(EnhancedValueInfo values)
    {
        var plusValue = values.PlusValue;
        var plusMax   = values.PlusMax;

        // The plus value was already clamped to plusMax, so reaching the max shows only the
        // reached-max label and skips the text below.
        if (plusMax <= plusValue)
        {
            this.plusTextRoot.gameObject.SetActive(false);
            this.reachPlusMaxTextRoot.gameObject.SetActive(true);

            return;
        }

        this.plusTextRoot.gameObject.SetActive(true);
        this.reachPlusMaxTextRoot.gameObject.SetActive(false);

        // For example, 3 gives "+3", while 0 gives "0" because the branch below strips the plus
        // sign. The max text always keeps its plus, as in "+5".
        string plusValueString = $"+{plusValue}";

        TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusMaxText);
        TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusSlashLabel);

        // プラス数が0だった場合は+記号を消す
        if (plusValue <= 0)
        {
            plusValueString = plusValueString.Replace("+", "");
            TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusValueText);
        }
        else
        {
            TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusValueText);
        }

        plusValueText.text = plusValueString;
        plusMaxText.text = $"+{plusMax}";

        // The root is sized to the sum of the current widths of the value, slash and max text
        // rects.
        var textWidth = this.plusValueText.rectTransform.sizeDelta.x + this.plusSlashLabel.rectTransform.sizeDelta.x + plusMaxText.rectTransform.sizeDelta.x;

        this.plusTextRoot.SetWidthDelta(textWidth);
    }

    /// <summary>
    /// Selected materials are read from info here rather than from the entities argument.
    /// UpdateLevelUpText builds both from the same source.
    /// </summary>
    private EnhancedValueInfo GenerateAccessoryEnhancedValueInfo(AccessoryEntity accessoryEntity, List<IEnhanceableEntity> entities)
    {
        // プラス値MAX
        int plusMax = accessoryEntity.MaxPlusValue;
        // 現在のプラス値
        int plusValue = Mathf.Clamp(EnhanceAccessoryService.Instance.GetPlusValue(accessoryEntity, info.SelectedEntities.ToList()), 0, plusMax);
        // エンハンス（プラス値やレベル）後の値
        var margedData = EnhanceAccessoryService.Instance.GetSpecByAfterEnhance(accessoryEntity , entities) as AccessoryEntity;
        // Before stats come from the entity unchanged, and after stats come from the copy the
        // service returns with the materials applied.
        return new EnhancedValueInfo
        {
            Rarity = accessoryEntity.Rarity,
            PlusValue = plusValue,
            PlusMax = plusMax,
            BeforeHitPoint = accessoryEntity.HitPoint,
            BeforeAttack = accessoryEntity.Attack,
            BeforeDefense = accessoryEntity.Defense,
            BeforeActivity = accessoryEntity.Activity,
            AfterHitPoint = margedData.HitPoint,
            AfterAttack = margedData.Attack,
            AfterDefense = margedData.Defense,
            AfterActivity = margedData.Activity,
        };
    }

    /// <summary>
    /// The plus value is clamped into 0..plusMax. For example, 7 with a max of 5 becomes 5, and -1
    /// becomes 0.
    /// </summary>
    private EnhancedValueInfo GenerateGuardianEnhancedValueInfo(GuardianEntity guardianEntity, List<IEnhanceableEntity> entities)
    {
        // プラス値MAX
        int plusMax = guardianEntity.MaxPlusValue;
        // 現在のプラス値
        int plusValue = Mathf.Clamp(EnhanceGuardianService.Instance.GetPlusValue(guardianEntity, entities), 0, plusMax);
        // エンハンス（プラス値やレベル）後の値
        var margedData = EnhanceGuardianService.Instance.GetSpecByAfterEnhance(guardianEntity, entities) as GuardianEntity;
        return new EnhancedValueInfo
        {
            Rarity = guardianEntity.Rarity,
            PlusValue = plusValue,
            PlusMax = plusMax,
            BeforeHitPoint = guardianEntity.HitPoint,
            BeforeAttack = guardianEntity.Attack,
            BeforeDefense = guardianEntity.Defense,
            BeforeActivity = guardianEntity.Activity,
            AfterHitPoint = margedData.HitPoint,
            AfterAttack = margedData.Attack,
            AfterDefense = margedData.Defense,
            AfterActivity = margedData.Activity,
        };
    }

    /// <summary>
    /// Carries the computed values from the generator methods to UpdateLevelUpText and
    /// SetPlusValueText.
    /// </summary>
    public class EnhancedValueInfo
    {
        public Rarity Rarity { get; set; }
        public int PlusValue { get; set; }
        public int PlusMax { get; set; }
        public int BeforeHitPoint { get; set; }
        public int BeforeAttack { get; set; }
        public int BeforeDefense { get; set; }
        public int BeforeActivity { get; set; }
        public int AfterHitPoint { get; set; }
        public int AfterAttack { get; set; }
        public int AfterDefense { get; set; }
        public int AfterActivity { get; set; }
    }
}
}
