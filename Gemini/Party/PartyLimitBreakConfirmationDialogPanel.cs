/*
 * Panel body of the limit break confirmation dialog, holding the title, OK and Cancel buttons, a
 * question text and before/after level-cap texts. The button handlers only invoke OnOk and
 * OnCancel, which the owning dialog assigns. SwitchText picks evolution or limit break wording and
 * decides which texts are shown, while the level properties format whatever values they are given.
 */
#nullable enable

using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;


namespace Gemini.Party
{
    public class PartyLimitBreakConfirmationDialogPanel
        : DialogPanelBase<PartyLimitBreakConfirmationDialog, PartyLimitBreakConfirmationDialog.ShowParameter>
    {
        private const string SelectTitle = "確認";

        [SerializeField]
        private Button cancelButton = default!;
        [SerializeField]
        private Button okButton = default!;
        [SerializeField]
        private Text limitBreakText = default!;
        [SerializeField]
        private Text evolutionText = default!;
        [SerializeField]
        private Text beforeLevelText = default!;
        [SerializeField]
        private Text afterLevelText = default!;
        [SerializeField]
        private Text evolutionCurrentLevelText = default!;
        [SerializeField]
        private Text evolutionReturnLevelText = default!;

        public override bool UseDialogFrame => true;

        public Action? OnOk;

        public Action? OnCancel;

        public string LimitBreakText
        {
            get { return limitBreakText.text; }
            set { limitBreakText.text = value; }
        }

        public string EvolutionText
        {
            get { return evolutionText.text; }
            set { evolutionText.text = value; }
        }

        /// <summary>
        /// The getter returns the formatted text, not the value set; for example, setting "50"
        /// shows and returns "Lv.上限 50 →".
        /// </summary>
        public string BeforeLevelText
        {
            get { return beforeLevelText.text; }
            set { beforeLevelText.text = $"Lv.上限 {value} →"; }
        }

        /// <summary>
        /// One value feeds two texts: setting "60" shows "60" after the arrow and "Lv.60 → " in the
        /// evolution current-level text.
        /// </summary>
        public string AfterLevelText
        {
            get { return afterLevelText.text; }
            set
            {
                afterLevelText.text = value;
                EvolutionCurrentLevelText = value;
            }
        }

        public string EvolutionCurrentLevelText
        {
            get { return evolutionCurrentLevelText.text; }
            set { evolutionCurrentLevelText.text = $"Lv.{value} → "; }
        }

        /// <summary>
        /// The handlers read OnOk and OnCancel at click time, so those can be assigned after
        /// deploy.
        /// </summary>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = SelectTitle;
            okButton.OnClick(_ =>
            {
                OnOk?.Invoke();
            });

            cancelButton.OnClick(_ =>
            {
                OnCancel?.Invoke();
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Evolution mode shows the three evolution texts; limit break mode hides them and moves
        /// the question and level texts to fixed local positions.
        /// </summary>
        public void SwitchText(bool isEvolutionState)
        {
            string type;
            if (isEvolutionState)
            {
                type = "神化";
                evolutionText.gameObject.SetActive(true);
                evolutionCurrentLevelText.gameObject.SetActive(true);
                evolutionReturnLevelText.gameObject.SetActive(true);
            }
            else
            {
                type = "限界突破";
                evolutionText.gameObject.SetActive(false);
                evolutionCurrentLevelText.gameObject.SetActive(false);
                evolutionReturnLevelText.gameObject.SetActive(false);
                limitBreakText.gameObject.transform.localPosition = new Vector2(1, 40);
                beforeLevelText.gameObject.transform.localPosition = new Vector2(-33, -10);
                afterLevelText.gameObject.transform.localPosition = new Vector2(92, -10);
            }

            // The chosen word goes into the question text; for example, limit break mode gives
            // "限界突破しますか？".
            LimitBreakText = $"{type}しますか？";
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
