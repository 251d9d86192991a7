namespace Gemini.Scenario
{
  using UnityEngine;

  /// <summary>
  /// シナリオ用フェードマテリアル管理
  /// </summary>
  [PrefabAttribute("ScenarioFadeMaterialManager", true)]
  public class ScenarioFadeMaterialManager : SingletonMonoBehaviour<ScenarioFadeMaterialManager>
  {
    /// <summary>
    /// シーンのモデルクラス参照保持
    /// </summary>
    /// <value>シーンのモデルクラス</value>
    SceneModel _sceneModel;

    /// <summary>
    /// スライドフェードマテリアル
    /// </summary>
    /// <value>スライドフェードマテリアル</value>
    [SerializeField]
    Material slideFadeMaterial;

    /// <summary>
    /// スライドフェードコンポーネント
    /// </summary>
    /// <value>スライドフェードコンポーネント</value>
    ScenarioFadeMaterial _slideFadeMaterial;

    /// <summary>
    /// 上下フェードマテリアル
    /// </summary>
    /// <value>上下フェードマテリアル</value>
    [SerializeField]
    Material upDownFadeMaterial;

    /// <summary>
    /// 上下フェードコンポーネント
    /// </summary>
    /// <value>上下フェードコンポーネント</value>
    ScenarioFadeMaterial _upDownFadeMaterial;

    /// <summary>
    /// 中心拡大フェードマテリアル
    /// </summary>
    /// <value>中心拡大フェードマテリアル</value>
    [SerializeField]
    Material expandCenterFadeMaterial;

    /// <summary>
    /// 中心拡大フェードコンポーネント
    /// </summary>
    /// <value>中心拡大フェードコンポーネント</value>
    ScenarioFadeMaterial _expandCenterFadeMaterial;

    /// <summary>
    /// フィルターマテリアル
    /// </summary>
    /// <value>フィルターマテリアル</value>
    [SerializeField]
    Material filterMaterial;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="model">シーン情報クラス</param>
    public void Initialized(SceneModel model)
    {
      // A null model leaves the one set before in place.
      if (model != null)
      {
        _sceneModel = model;
      }
    }

    /// <summary>
    /// スライドフェードパネルの生成
    /// </summary>
    public ScenarioFadeMaterial SlideFadeMaterial
    {
      get
      {
        if (_slideFadeMaterial == null)
        {
          // Each fade wrapper is made on first use and reused after, so all callers share one
          // state.
          _slideFadeMaterial = new ScenarioFadeMaterial(slideFadeMaterial);
        }
        return _slideFadeMaterial;
      }
    }

    /// <summary>
    /// 上下フェードパネルの生成
    /// </summary>
    public ScenarioFadeMaterial UpDownFadeMaterial
    {
      get
      {
        if (_upDownFadeMaterial == null)
        {
          // Built once on first access from the serialized material, then shared.
          _upDownFadeMaterial = new ScenarioFadeMaterial(upDownFadeMaterial);
        }
        return _upDownFadeMaterial;
      }
    }

    /// <summary>
    /// 中心拡大フェードパネルの生成
    /// </summary>
    public ScenarioFadeMaterial ExpandCenterFadeMaterial
    {
      get
      {
        if (_expandCenterFadeMaterial == null)
        {
          // Built once on first access from the serialized material, then shared.
          _expandCenterFadeMaterial = new ScenarioFadeMaterial(expandCenterFadeMaterial);
        }
        return _expandCenterFadeMaterial;

      }
    }

    /// <summary>
    /// フィルターパネルの作成
    /// </summary>
    public ScenarioFilterMaterial MakeScenarioFilterMaterial()
    {
      // Each filter gets its own material copy, so changes to one do not affect the others or the
      // asset.
      return new ScenarioFilterMaterial(GameObject.Instantiate(filterMaterial));
    }
  }
}
