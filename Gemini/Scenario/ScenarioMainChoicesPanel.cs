/*
 * Shows scenario choice buttons and animates them away once one is picked. AddChoiceButton spawns
 * a panel for each choice under choiceRoot and records it in ScenarioChoicePanelList. It also
 * raises the input blocker and tells the owner to disable its close button. RemoveAllChoiceButton
 * builds one per-frame callback that zooms and fades every panel, then runs it through a UniRx
 * micro-coroutine. When the 0.35 animation ends, or when OnCompleted asks for a skip,
 * DestroyChoicePanel removes all panels, lowers the blocker and re-enables the close button.
 */
namespace Gemini.Scenario
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    public class ScenarioMainChoicesPanel : DeployableComponentBase
    {
        [SerializeField] private Image blocker = default;
        [SerializeField] private ScenarioChoicePanel scenarioChoicePanelPrefab = default;
        [SerializeField] private RectTransform choiceRoot = default;
        [SerializeField] private GameObject uiBlock = default;

        /// <summary>
        /// Holds panels in creation order, so the index passed to RemoveAllChoiceButton matches the
        /// order in which buttons were added.
        /// </summary>
        public List<ScenarioChoicePanel> ScenarioChoicePanelList = new List<ScenarioChoicePanel>();
        /// <summary>
        /// Non-null while the exit animation runs; RemoveAllChoiceButton uses it as a busy flag and
        /// DestroyChoicePanel resets it.
        /// </summary>
        private IDisposable _fadeStream;
        /// <summary>
        /// Set by OnCompleted to cut the running animation short, and cleared each time a new
        /// animation starts.
        /// </summary>
        private bool _isSkip = false;
        /// <summary>
        /// Receives false when choices appear and true when they are removed.
        /// </summary>
        public Action<bool> ChangeCloseButtonEnable { get; set; }

        public void AddChoiceButton(string choiceText, Action<string> callBack = null)
        {
            if (!uiBlock.gameObject.activeSelf)
            {
                uiBlock.gameObject.SetActive(true);
            }
            var choicePanel = Instantiate(scenarioChoicePanelPrefab, choiceRoot);
            choicePanel.SetButtonInfo(choiceText, callBack);
            ScenarioChoicePanelList.Add(choicePanel);
            ChangeCloseButtonEnable?.Invoke(false);
            // The blocker catches raycasts only while choices are shown; OnDeploy and
            // DestroyChoicePanel turn this off again.
            blocker.raycastTarget = true;
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            blocker.raycastTarget = false;
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }

        public void RemoveAllChoiceButton(int index, Action onCompleted)
        {
            // A second call while an animation is running is ignored, and that call's onCompleted
            // is never invoked.
            if (_fadeStream != null)
            {
                return;
            }
            Action<float> act = null;
            // Each panel adds one lambda to a multicast delegate, and the per-iteration locals
            // keep each lambda tied to its own panel. With an empty list act stays null, which the
            // coroutine tolerates through its null-conditional call.
            for (int i = 0; i < ScenarioChoicePanelList.Count; i++)
            {
                // The panel at index grows while all others shrink; an index outside the list
                // makes every panel shrink.
                var isZoomin = i == index;
                var panel = ScenarioChoicePanelList[i].gameObject;
                var zoomAct = ZoomScale(panel, isZoomin);
                var outlineAct = FadeoutOutline(panel);
                var fadeAct = FadeoutGraphic(panel);
                if (act == null)
                {
                    act = val => { zoomAct?.Invoke(val); fadeAct?.Invoke(val); outlineAct?.Invoke(val); };
                }
                else
                {
                    act += val => { zoomAct?.Invoke(val); fadeAct?.Invoke(val); outlineAct?.Invoke(val); };
                }
            }
            // Clearing act at the end releases the captured panels; the caller's callback, if one
            // was given, runs before this.
            if(onCompleted == null)
            {
                onCompleted = () => act = null;
            }
            else
            {
                onCompleted += () => act = null;
            }
            _isSkip = false;
            // AddTo ties the stream to this component, so it is disposed if the component is
            // destroyed mid-animation.
            _fadeStream = Observable.FromMicroCoroutine((_)=> FadeAndZoomOutChoicePanel(act, onCompleted)).Subscribe(_ => { }).AddTo(this);
        }

        private Action<float> ZoomScale(GameObject obj, bool isZoomin)
        {
            // Always animates from scale 1, not from the current scale: at val 0.5 the chosen
            // panel is at 1.1 and the others are at 0.75.
            var rect = obj.transform as RectTransform;
            var fromScale = new Vector3(1, 1, 1);
            var toScale = fromScale * (isZoomin ? 1.2f : 0.5f);
            return val => { if (rect != null) rect.localScale = Vector3.Lerp(fromScale, toScale, val); };
        }

        private Action<float> FadeoutOutline(GameObject obj)
        {
            // Includes inactive children. Each outline's colour is captured here, so any later
            // colour change is overwritten by the fade. Dividing val by 0.85 reaches zero alpha at
            // 85 percent of the animation; for example, val 0.425 gives half the original alpha,
            // and Color.Lerp clamps anything beyond 1. Returns null when the panel has no
            // outlines.
            var outlines = obj.GetComponentsInChildren<Outline>(true);
            Action<float> res =  null;
            foreach (var row in outlines)
            {
                var outline = row;
                var fromCol = outline.effectColor;
                Color toCol = fromCol;
                toCol.a = 0;
                if (res == null)
                {
                    res = val =>
                    {
                        // Unity's null comparison also catches an outline that was destroyed while
                        // the animation runs.
                        if (outline == null){
                            return;
                        }
                        outline.effectColor = Color.Lerp(fromCol, toCol, val / 0.85f);
                    };
                }
                else
                {
                    res += val =>
                    {
                        if (outline == null){
                            return;
                        }
                        outline.effectColor = Color.Lerp(fromCol, toCol, val / 0.85f);
                    };
                }
            }
            return res;
        }

        private Action<float> FadeoutGraphic(GameObject obj)
        {
            // Same scheme as FadeoutOutline, applied to every Graphic including inactive ones, and
            // reaching zero alpha at val 0.9.
            var outlines = obj.GetComponentsInChildren<Graphic>(true);
            Action<float> res = null;
            foreach (var row in outlines)
            {
                var graphic = row;
                var fromCol = graphic.color;
                Color toCol = fromCol;
                toCol.a = 0;
                if (res == null)
                {
                    res = val =>
                    {
                        if (graphic == null){
                            return;
                        }
                        graphic.color = Color.Lerp(fromCol, toCol, val / 0.9f);
                    };
                }
                else
                {
                    res += val =>
                    {
                        if (graphic == null){
                            return;
                        }
                        graphic.color = Color.Lerp(fromCol, toCol, val / 0.9f);
                    };
                }
            }
            return res;
        }

        public void OnCompleted()
        {
            // Makes the running loop exit on its next frame; the coroutine then still applies the
            // end state and cleans up.
            _isSkip = true;
        }

        private IEnumerator FadeAndZoomOutChoicePanel(Action<float> callBack, Action onCompleted)
        {
            float timer = 0.0f;
            const float ANIMATION_TIME = 0.35f;
            // Time advances after the callback, so the first frame draws the start state. With a
            // Delta of 0.1 per frame, frames draw at 0, 0.29, 0.57 and 0.86 of the way, and then
            // the final call snaps to 1.
            while (ANIMATION_TIME>= timer)
            {
                // If the component is gone, stop without cleanup and without onCompleted.
                if (this == null || this.gameObject == null)
                {
                    yield break;
                }
                if (_isSkip)
                {
                    break;
                }
                var val = timer / ANIMATION_TIME;
                callBack?.Invoke(val);
                timer += TimeNode.Scenario.Delta;
                yield return null;
            }
            callBack?.Invoke(1);
            // Cleanup runs before onCompleted, so the caller sees an empty list and a cleared busy
            // flag.
            DestroyChoicePanel();
            onCompleted?.Invoke();
        }

        private void DestroyChoicePanel()
        {
            _fadeStream?.Dispose();
            _fadeStream = null;
            if (uiBlock.gameObject.activeSelf)
            {
                uiBlock.gameObject.SetActive(false);
            }
            // Destroys every child of choiceRoot, not only the panels in the list.
            foreach (Transform tran in choiceRoot)
            {
                Destroy(tran.gameObject);
            }
            blocker.raycastTarget = false;
            ChangeCloseButtonEnable?.Invoke(true);
            ScenarioChoicePanelList.Clear();
        }
    }
}
