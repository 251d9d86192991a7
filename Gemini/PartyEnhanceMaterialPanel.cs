/*
 * Holds the fields of one material row: item, icon, texts and four count buttons.
 * PartyEnhanceMaterialSelectorPanel fills these fields and wires the buttons.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using Gemini;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{

public class PartyEnhanceMaterialPanel : MonoBehaviour
{
    /// <summary>
    /// Reassigned on every refresh, so the button handlers act on whichever item the row currently
    /// shows.
    /// </summary>
    public EnhanceItemEntity itemEntity;
    public ItemIcon          itemIcon;
    public Image             bonusImage;
    public Text              nameText;
    public Button            minusButton;
    public Button            plusButton;
    public Button            maxButton;
    public Button            minButton;
    public Text              selectedCountText;
    public Text              countText;
}
}
