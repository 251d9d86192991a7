/*
 * Drives four face cut-in windows, one per screen corner, selected by FaceWindowType. Show and
 * hide calls both go through ShowPanel, which switches the panel's active state and replaces its
 * character image only when a sprite is given. Hiding therefore keeps the last image for the next
 * show. OnDeploy sets each panel's side flag.
 */
namespace Gemini.Scenario
{
    using System.Threading.Tasks;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    public class ScenarioMainCutinPanel : DeployableComponentBase
    {
        [SerializeField] private ScenarioCutinPanel leftUpCutinPanel = default;
        [SerializeField] private ScenarioCutinPanel leftDownCutinPanel = default;
        [SerializeField] private ScenarioCutinPanel rightUpCutinPanel = default;
        [SerializeField] private ScenarioCutinPanel rightDownCutinPanel = default;

        /// <summary>
        /// Pivot passed when hiding; ShowPanel never uses it, because no sprite comes with a hide.
        /// </summary>
        Vector2 _zeroVec2 = new Vector2(0, 0);

        public void VisibleCutinPanel(FaceWindowType faceWindowType, Sprite characterSprite, Color characterColor, Vector2 pivot)
        {
            ShowCutinPanel(faceWindowType, characterSprite, characterColor, true, pivot);
        }
 
        public void SetBackgroundCutinPanel(FaceWindowType faceWindowType, Sprite backgroundSprite, Color backgroundColor)
        {

        }

        public void HideCutinPanel(FaceWindowType faceWindowType)
        {
            ShowCutinPanel(faceWindowType, null, Color.clear, false, _zeroVec2);
        }

        /// <summary>
        /// Hides each corner directly rather than going through GetCutinPanel.
        /// </summary>
        public void HideAllCutinPanel()
        {
            ShowPanel(leftUpCutinPanel, null, Color.clear, false, _zeroVec2);
            ShowPanel(leftDownCutinPanel, null, Color.clear, false, _zeroVec2);
            ShowPanel(rightUpCutinPanel, null, Color.clear, false, _zeroVec2);
            ShowPanel(rightDownCutinPanel, null, Color.clear, false, _zeroVec2);
        }

        /// <summary>
        /// A reset only hides all four panels; their images stay set.
        /// </summary>
        public void OnReset()
        {
            HideAllCutinPanel();
        }

        /// <summary>
        /// Only the four corner values map to a panel; any other value yields null.
        /// </summary>
        private ScenarioCutinPanel GetCutinPanel(FaceWindowType faceWindowType)
        {
            switch (faceWindowType)
            {
                case FaceWindowType.LeftUp:
                    return leftUpCutinPanel;
                case FaceWindowType.LeftDown:
                    return leftDownCutinPanel;
                case FaceWindowType.RightUp:
                    return rightUpCutinPanel;
                case FaceWindowType.RightDown:
                    return rightDownCutinPanel;
            }
            return null;
        }

        private void ShowCutinPanel(FaceWindowType faceWindowType, Sprite characterSprite, Color characterColor, bool show, Vector2 pivot)
        {
            ShowPanel(GetCutinPanel(faceWindowType), characterSprite, characterColor, show, pivot);
        }

        private void ShowPanel(ScenarioCutinPanel panel, Sprite characterSprite, Color characterColor, bool show, Vector2 pivot)
        {
            // Calls SetActive only when the state actually changes.
            if (panel.gameObject.activeSelf != show)
            {
                panel.gameObject.SetActive(show);
            }
            // A null sprite leaves the current image, colour and pivot untouched.
            if (characterSprite != null)
            {
                panel.SetCharacterImage(characterSprite, characterColor, pivot);
            }
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The side flags are reassigned on every deploy.
            leftUpCutinPanel.IsLeft = true;
            leftDownCutinPanel.IsLeft = true;
            rightUpCutinPanel.IsLeft = false;
            rightDownCutinPanel.IsLeft = false;
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
