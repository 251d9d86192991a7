/*
 * Hosts the fishing note panel, creating it from the serialized prefab once on deploy, then
 * resetting and showing it when the dialog opens and hiding it when it closes.
 */
using GeServerAgent.Model.Service;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini {
  public class FishingNoteDialog : DialogComponentBase<FishingNoteDialog.ShowParameter> {
    [SerializeField]
    private FishingNoteDialogPanel fishingNotePanelPrefab;
    public FishingNoteDialogPanel _fishingNotePanel;
    private FishingBaitList _fishingBaitList;

    public class ShowParameter {
      public ShowParameter() {
      }
    }
    protected override void OnDialogShow(ShowParameter param) {
      // The null checks make show and hide do nothing until deploy has created the panel; OnShow
      // is started without being awaited.
      _fishingNotePanel?.OnShow();
      _fishingNotePanel?.gameObject.SetActive(true);
    }

    protected override void OnDialogHide() {
      _fishingNotePanel?.gameObject.SetActive(false);
    }

    protected override async Task OnDialogDeploy() {
      var layoutOption = new ListLayoutOption();
      if (_fishingNotePanel == null) {
        _fishingNotePanel = await fishingNotePanelPrefab.Deploy<FishingNoteDialogPanel>(fishingNotePanelPrefab, this, layoutOption);
      }
    }

    protected override void OnDialogUndeploy() {
    }
  }
}
