/*
 * Hosts the panel-mission view inside a dialog. Deploy creates the panel from a prefab the first
 * time and sets the back button's sprite from the menu atlas. Show wires the back button to the
 * caller's close callback and asks the panel to load its missions. Undeploy drops the panel
 * reference, so the next deploy builds a fresh one.
 */
using System;
using System.Threading.Tasks;
using Gemini.PanelMission;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class PanelMissionDialog : DialogComponentBase<PanelMissionDialog.ShowParameterType>
    {
        public class ShowParameterType
        {
            public Action OnClose { get; set; }
        }

        [SerializeField]
        PanelMissionDialogPanel panelMissionDialogPanelPrefab = null;

        PanelMissionDialogPanel _panelMissionDialogPanel = null;

        // 戻るボタン
        [SerializeField]
        Button backButton = null;

        protected override async Task OnDialogDeploy()
        {
            if (_panelMissionDialogPanel == null)
            {
                // The null check means a second deploy without an undeploy in between reuses the
                // existing panel instead of creating another.
                _panelMissionDialogPanel = await panelMissionDialogPanelPrefab.Deploy<PanelMissionDialogPanel>(panelMissionDialogPanelPrefab, this, new LayoutOption { MarginTop = -70 }, null);
            }
            backButton.image.sprite = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("backButton");
        }

        // 表示
        protected override void OnDialogShow(ShowParameterType param)
        {
            // If deploy has not produced a panel, showing does nothing, and the back button is
            // left unwired.
            if (_panelMissionDialogPanel != null)
            {
                // 戻るボタンの処理
                backButton.OnClick((Action<Button>)(_ =>
                {
                    // OnClose is optional, and a null callback makes the button a no-op.
                    param.OnClose?.Invoke();
                }));

                _panelMissionDialogPanel.LoadPanelMission();
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogUndeploy()
        {
            _panelMissionDialogPanel = null;
        }
    }
}
