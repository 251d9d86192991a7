/*
 * Shows a catch result. The result panel is created from the serialized prefab once on deploy, and
 * every show scales it for wide screens and passes it the result and unit id.
 */
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini {
  public class FishingResultDialog : DialogComponentBase<FishingResultDialog.ShowParameter> {
    [SerializeField]
    private FishingResultDialogPanel fishingResultPanelPrefab;
    private FishingResultDialogPanel _fishingResultPanel;
    private FishingBaitList _fishingBaitList;

    public class ShowParameter {
      /// <summary>
      /// The result to display and the unit id, both passed unchanged to the panel's SetResult.
      /// </summary>
      public FishingResultEntity result;
      public long unitId;

      public ShowParameter(FishingResultEntity result, long unitId) {
        this.result = result;
        this.unitId = unitId;
      }
    }
    /// <summary>
    /// Uses the panel without a null check, so it relies on OnDialogDeploy having run first; the
    /// wide-screen scale is set again on each show.
    /// </summary>
    protected override void OnDialogShow(ShowParameter param) {
      if (ScreenUtil.ScreenIsWiderAspectThan(16, 9)) {
        _fishingResultPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
      }

      _fishingResultPanel.SetResult(param.result, param.unitId);
    }

    protected override void OnDialogHide() {
    }

    protected override async Task OnDialogDeploy() {
      var layoutOption = new ListLayoutOption();
      if (_fishingResultPanel == null) {
        _fishingResultPanel = await fishingResultPanelPrefab.Deploy<FishingResultDialogPanel>(fishingResultPanelPrefab, this, layoutOption);
      }
    }

    protected override void OnDialogUndeploy() {
    }
  }
}
