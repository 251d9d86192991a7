/*
 * One row of the formation selection list. It shows a formation's name, level and a formation
 * icon, and shows a buy button only for formations the player does not own. Clicks on the row and
 * on the buy button are forwarded to callbacks supplied by the caller.
 */
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleFormationSelectDialogListItem : MonoBehaviour
    {
        [SerializeField] private Button button;

        [SerializeField] private Text formationName;
        [SerializeField] private Text formationLevel;
        public BattleFormationEntity BattleFormation { get; private set; }
        [SerializeField] private Gemini.BattleFormationIcon battleFormationIconPrefab;
        [SerializeField] private RectTransform iconArea;
        [SerializeField] private Button buyButton;

        /// <summary>
        /// Sets the texts through Refresh, wires both buttons and creates the icon. The icon is
        /// made only here, so later Refresh calls update the texts and the buy button but not the
        /// icon.
        /// </summary>
        public void Init(BattleFormationEntity battleFormation, System.Action onClick, System.Action onBuyButtonClick)
        {
            Refresh(battleFormation);

            buyButton.OnClick(_ =>
            {
                onBuyButtonClick();
            });

            var battleFormationIcon = Instantiate<BattleFormationIcon>(battleFormationIconPrefab, iconArea.transform);

            battleFormationIcon.Refresh(battleFormation);
            battleFormationIcon.RaycastTarget = false;

            button.OnClick(_ =>
            {
                onClick();
            });
        }

        public void Refresh(BattleFormationEntity battleFormation)
        {
            BattleFormation = battleFormation;
            formationName.text = battleFormation.BattleFormationName;
            // For example, Level 3 is shown as "Lv.3". The buy button is visible only while
            // IsHaving is false.
            formationLevel.text = $"Lv.{battleFormation.Level}";
            buyButton.gameObject.SetActive(!battleFormation.IsHaving);
        }
    }
}
