using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using GeServerAgent;
using UnityEngine.Networking;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Gemini
{
  /// <summary>
  /// 本部施設情報レイヤー Binder
  /// </summary>
  public class HeadQuarterFacilityInfoLayer : DeployerBinder
  {
    [SerializeField] Image facilityImage;
    [SerializeField] Image iconImage;
    [SerializeField] Text nameText;
    [SerializeField] Text levelText;
    [SerializeField] Text descriptionText;

    [SerializeField] Text hpBonusText;
    [SerializeField] Text attackBonusText;
    [SerializeField] Text defenceBonusText;
    [SerializeField] Text activityBonusText;

    [SerializeField] Text conditionTitleText;
    [SerializeField] Text conditionText;

    /// <summary>
    /// 将来拡張用
    /// </summary>
    [SerializeField] Text productionText;

    /// <summary>
    /// 将来拡張用
    /// </summary>
    [SerializeField] Text storageText;

    [SerializeField] Button effectDetailButton;

    [SerializeField] Button materialButton;
    [SerializeField] AbilityListComponent abilityListComponentPrefab;
    // Info
    [SerializeField] Button closeButton;
    [SerializeField] HeadQuarterMaterialConfirmComponent confirmPrefab;
    [SerializeField] GameObject HeadQuarterFacilityInfoLayerPanel;
    [SerializeField] Transform constructButtonRect;
    [SerializeField] Text timeText;
    [SerializeField] Button constructCloseButton;
    [SerializeField] Button constructButton;
    

    DialogDimmerButton _dimmer;
    
    Action showEnhanceMaterials;
    HeadQuarterFacilityInfoLayerArgs facilityInfoLayerArgs;
    HeadQuarterConstructionEntity constructionEntity;
    IEnumerable<long> abilityIdList;
    public override void Bind(SceneModel model)
    {
      model.View.OnShowDialog
        .Where(a => a.args is HeadQuarterFacilityInfoLayerArgs)
        .Select(a => (HeadQuarterFacilityInfoLayerArgs)a.args)
        .Subscribe(async args => await InitializedPlaceInfo(args, model, this.GetComponent<ViewLayer>()) )
        .AddTo(Disposables);

      effectDetailButton.OnClick(b => model.View.ShowMessageDialog("アビリティ詳細", abilityListComponentPrefab.gameObject, () => { }, async (obj, close) =>
      {
        await obj.GetComponent<AbilityListComponent>().Initialize(abilityIdList);
      }));

      materialButton.OnClick(b => showEnhanceMaterials?.Invoke());
      constructButton.OnClick(b =>
      {
        if (facilityInfoLayerArgs.ConstructionInfo.IsConstructable)
        {
          OnClickConstructButton(model);
        }
        else
        {
          showEnhanceMaterials?.Invoke();
        }
      });
      closeButton.OnClick(b => CloseDialog());
      constructCloseButton.OnClick(b => CloseDialog());
    }

    /// <summary>
    /// 施設情報レイヤー初期化処理
    /// </summary>
    /// <param name="args">遷移元の情報</param>
    private async Task InitializedPlaceInfo(HeadQuarterFacilityInfoLayerArgs args, SceneModel model, ViewLayer layer)
    {
      this.facilityInfoLayerArgs = args;

      if (null == _dimmer)
      {
        _dimmer = await DialogPrefabCache.Instance.DeployDialogDimmerButton(this);
        _dimmer.OnClick = CloseDialog;
      }

      constructionEntity = args.DisplayInfoType == HeadQuarterFacilityInfoLayerArgs.InfoType.Facility
        ? ServerProvider.Model.HeadQuarter.FindConstruction(args.Place.Entity.FacilityId.Value, args.Place.Entity.FacilityLevel + 1)
        : args.ConstructionInfo.Construction;

      SetBaseFacilityInfo(model);

      if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
        HeadQuarterFacilityInfoLayerPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;

      // Viewレイヤーを表示状態にする
      layer.Show();
    }

    /// <summary>
    /// ダイアログを閉じる時の共通処理
    /// </summary>
    private void CloseDialog()
    {
      this.GetComponent<ViewLayer>().Hide();
      facilityInfoLayerArgs.CloseCallback?.Invoke();
    }

    /// <summary>
    /// infoTypeごとに取る情報を変更する
    /// </summary>
    private void SetBaseFacilityInfo(SceneModel model)
    {
      var isVisible = true;
      switch (facilityInfoLayerArgs.DisplayInfoType)
      {
        case HeadQuarterFacilityInfoLayerArgs.InfoType.Facility:
          SetFacilityInfo(model, facilityInfoLayerArgs.Place);

          if (facilityInfoLayerArgs.Place.IsMaxLevel)
          {
            isVisible = false;
            conditionText.text = "最大レベルです";
            materialButton.interactable = false;
          }
          break;
        case HeadQuarterFacilityInfoLayerArgs.InfoType.Construction:
          SetConstructFacilityInfo(model);
          break;
      }
      if (isVisible)
      {
        conditionText.text = constructionEntity != null ? constructionEntity.Description : "エラー : 建設情報がありません";
        materialButton.interactable = constructionEntity != null;
        showEnhanceMaterials = () => model.View.ShowMessageDialog("消費素材確認", confirmPrefab.gameObject, () => { }, (obj, close) =>
        {
          obj.GetComponent<HeadQuarterMaterialConfirmComponent>().Initialize(model.FindModel<HeadQuarterModel>(), constructionEntity);
        });
      }

      closeButton.gameObject.SetActive(facilityInfoLayerArgs.DisplayInfoType == HeadQuarterFacilityInfoLayerArgs.InfoType.Facility);
      constructButtonRect.gameObject.SetActive(facilityInfoLayerArgs.DisplayInfoType == HeadQuarterFacilityInfoLayerArgs.InfoType.Construction);
    }

    /// <summary>
    /// すでに存在する施設の情報の取得
    /// </summary>
    /// <param name="place">配置場所</param>
    public void SetFacilityInfo(SceneModel model, HeadQuarterPlace place)
    {
      facilityImage.sprite = place.FacilityImage;
      iconImage.sprite = place.FacilityIcon;
      nameText.text = place.FacilityEntity.Name;

      conditionTitleText.text = "Lv.アップ条件";

      levelText.text = $"Lv.{place.Entity.FacilityLevel}";
      descriptionText.text = place.FacilityEntity.Description;

      SetSpecText(place.FacilitySpecEntity);
      abilityIdList = place.FacilitySpecEntity.Abilities.Select(ability => ability.AbilityId);
      effectDetailButton.gameObject.SetActive(place.FacilitySpecEntity.Abilities.Any());

    }

    /// <summary>
    /// 存在しない施設の情報の取得
    /// </summary>
    public void SetConstructFacilityInfo(SceneModel model)
    {
      var hqModel = model.FindModel<HeadQuarterModel>();
      var constructionInfo = facilityInfoLayerArgs.ConstructionInfo;

      Observable.ReturnUnit().Subscribe(async _ =>
      {
        facilityImage.sprite = await hqModel.ImageManager.GetFacilitySprite(constructionInfo.Facility.ImageResourceId);
        iconImage.sprite = await hqModel.ImageManager.GetFacilityIconSprite(constructionInfo.Facility.IconResourceId);
      });
      nameText.text = constructionInfo.Facility.Name;
      conditionTitleText.text = "建設条件";

      levelText.text = "Lv.1";
      descriptionText.text = constructionInfo.Facility.Description;

      var targetSpec = ServerProvider.Model.HeadQuarter.FindFacilitySpec(constructionInfo.Facility.FacilityId, 1);

      abilityIdList = targetSpec.Abilities.Select(ability => ability.AbilityId);

      SetSpecText(targetSpec);

      timeText.text = TimeSpan.FromSeconds(constructionInfo.Construction.ConstructionTime).ToString();

      effectDetailButton.gameObject.SetActive(targetSpec.Abilities.Any());
    }

    private void SetSpecText(HeadQuarterFacilitySpecEntity facilitySpecEntity)
    {
      var templeSpec = facilitySpecEntity as HeadQuarterTempleFacilitySpecEntity;
      hpBonusText.text = templeSpec != null && templeSpec.HpBonus != 0 ? $"+{templeSpec.HpBonus}" : "なし";
      attackBonusText.text = templeSpec != null && templeSpec.AttackBonus != 0 ? $"+{templeSpec.AttackBonus}" : "なし";
      defenceBonusText.text = templeSpec != null && templeSpec.DefenceBonus != 0 ? $"+{templeSpec.DefenceBonus}" : "なし";
      activityBonusText.text = templeSpec != null && templeSpec.ActivityBonus != 0 ? $"+{templeSpec.ActivityBonus}" : "なし";
      productionText.text = "なし";
      storageText.text = "なし"; 
    }

    private void OnClickConstructButton(SceneModel model)
    {
      var info = facilityInfoLayerArgs.ConstructionInfo;
      var hqModel = model.FindModel<HeadQuarterModel>();

      model.View.ShowConfirmDialog("消費素材確認", confirmPrefab.gameObject, async () =>
      {
        var beforeBlockerState = model.View.NonAnimationBlock;
        model.View.NonAnimationBlock = true;
        model.View.LayerFlag = ViewLayerFlagName.HeadQuarterMain;
        await hqModel.Construct(facilityInfoLayerArgs.Place, info.Facility.FacilityId, info.Construction.Level);
        model.View.NonAnimationBlock = beforeBlockerState;
      }, () => { },
      (obj, ok, close) =>
      {
        obj.GetComponent<HeadQuarterMaterialConfirmComponent>().Initialize(hqModel, info.Construction);
      });
    }
  }
}
