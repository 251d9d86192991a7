/*
 * Renders one backlog entry: the speaker name, text set through the ruby manager, and an optional
 * voice replay button inherited from IconBase. Choice entries get a fixed label and their own
 * colours. Each time the object is enabled, End is called on the ruby manager and the text's
 * vertices are marked dirty one frame later. SetLogBind can add the same step right at enable
 * time.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioLogIconPanel : IconBase
    {
        [SerializeField] private Text characterNameText;

        [SerializeField] private Text scenarioText;

        [SerializeField] private RubyModifyManager rubyManager;

        private static readonly string choiceColorFormat = "<color=#ffff37>{0}</color>";

        public bool IsChoices { get; set; }

        /// <summary>
        /// Holds the delayed refresh from the latest OnEnable so Dispose can cancel it.
        /// </summary>
        private IDisposable enableStream;


        public void SetLogBind()
        {
            // Each call adds another subscription tied to the GameObject's lifetime, so calling it
            // twice runs the refresh twice per enable.
            this.OnEnableAsObservable().Subscribe(_ =>
            {
                rubyManager.End();
                scenarioText.SetVerticesDirty();
            }).AddTo(gameObject);
        }

        public override void Dispose()
        {
            enableStream?.Dispose();
            enableStream = null;
            base.Dispose();
        }

        private void OnEnable()
        {
            // DelayFrame(1) defers the refresh to the next frame. AddTo(this) disposes the
            // subscription together with the component.
            enableStream = Observable.Return(Unit.Default).DelayFrame(1).Subscribe(_ =>
                {
                    rubyManager?.End();
                    scenarioText?.SetVerticesDirty();
                }
            ).AddTo(this);
        }

        public void SetScenarioLog(string characterName, string scenario, bool isChoice, System.Action onPlayVoice = null)
        {
            characterNameText.text = characterName;

            // A choice entry replaces the speaker name with a fixed label and recolours the name,
            // its outlines and the body text. The other branch leaves the colours as they are.
            if (isChoice)
            {
                Color choiceColor = new Color32(0xFF, 190, 13, 0xFF);
                Color choiceOutlineColor = new Color32(77, 32, 0, 0xFF);
                Color rubyOutlineColor = new Color32(8, 28, 56, 0xFF);

                characterNameText.text = "Choice";

                characterNameText.color = choiceColor;

                var outlines = characterNameText.GetComponents<Outline>();
                foreach (var outline in outlines)
                {
                    outline.effectColor = choiceOutlineColor;
                }

                scenarioText.color = choiceColor;

                // Only the first ruby outline colour is replaced.
                rubyManager.OutlineColors[0] = rubyOutlineColor;

                rubyManager.SetText(scenario);
            }
            else
            {
                rubyManager.SetText(scenario);
            }


            // Without a voice callback the replay button is hidden and no click handler is wired.
            if (onPlayVoice == null)
            {
                if (iconButton.gameObject.activeSelf)
                {
                    iconButton.gameObject.SetActive(false);
                }

                return;
            }

            if (!iconButton.gameObject.activeSelf)
            {
                iconButton.gameObject.SetActive(true);
            }

            iconButton.OnClick(_ => { onPlayVoice(); }
            );
        }

        /// <summary>
        /// Selection has no visual effect on log entries.
        /// </summary>
        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
