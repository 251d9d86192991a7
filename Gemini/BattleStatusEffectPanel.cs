/*
 * Fills one status effect row with the icon from the battle's icon set, the label, the description
 * and how long the effect lasts.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleStatusEffectPanel : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Text nameText;
        [SerializeField] private Text descText;
        [SerializeField] private Text durationTypeText;
        [SerializeField] private Text durationText;

        public void SetStatusEffect(BattleModel battle, BattleStatusEffectEntity se)
        {
            // A subtype with no icon entry leaves the sprite null.
            icon.sprite = battle.Resource.GetIcon(se.SubType())?.sprite;
            nameText.text = se.Status.GetLabel();
            descText.text = se.MakeDescription();
            // Turn-based effects show remaining turns and count-based ones show remaining uses.
            // Any other effect is labelled permanent, with the number text cleared.
            if (se.IsDurationTurn)
            {
                durationTypeText.text = "残りターン";
                durationText.text = se.RemainingTurn.Value.ToString();
            }
            else if (se.IsDurationCount)
            {
                durationTypeText.text = "残り回数";
                durationText.text = se.RemainingCount.Value.ToString();
            }
            else
            {
                durationTypeText.text = "永続";
                durationText.text = "";
            }

        }

    }
}
