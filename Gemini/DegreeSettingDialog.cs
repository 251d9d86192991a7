/*
 * A dialog that builds its panel once from the prefab when deployed and passes each show call's
 * parameter to that panel's Initialize. ShowParameterType carries the current degree words and
 * their ids, the text colour, the plate sprite and id, and a changeDegree callback.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
  /// <summary>
  /// 称号設定のダイアログ
  /// </summary>
  public class DegreeSettingDialog : DialogComponentBase<DegreeSettingDialog.ShowParameterType>
  {
    public class ShowParameterType
    {
      public Sprite currentPlateSprite;
      public string firstWord;
      public long firstWordId;
      public string secondWord;
      /// <summary>
      /// Only the second word id is nullable, which matches the long? slot in changeDegree.
      /// </summary>
      public long? secondWordId;
      public string thirdWord;
      public long thirdWordId;
      public GeServerAgent.Model.Entity.Define.ProfileDegreeWordColorType textColor;
      public long plateId;
      public Action<string, long, string, long?, string, long, GeServerAgent.Model.Entity.Define.ProfileDegreeWordColorType, Sprite, long> changeDegree;
    }

    [SerializeField]
    DegreeSettingDialogPanel panelPrefab;

    DegreeSettingDialogPanel _panel;

    protected override async Task OnDialogDeploy()
    {
      // The null check means repeated deploys reuse one panel; OnDialogUndeploy clears the field
      // so the next deploy creates a fresh panel.
      if (null == _panel)
      {
        _panel = await panelPrefab.Deploy(panelPrefab, this, new LayoutOption(), null);
        ScreenUtil.TryResizeForWiderScreenBasedOnWebGL(_panel.transform);
      }
    }

    protected override void OnDialogUndeploy()
    {
      _panel = null;
    }

    protected override void OnDialogHide()
    {
    }

    protected override void OnDialogShow(ShowParameterType param)
    {
      // Relies on OnDialogDeploy having run first; if it has not, _panel is null and this throws.
      _panel.Initialize(param);
    }
  }
}
