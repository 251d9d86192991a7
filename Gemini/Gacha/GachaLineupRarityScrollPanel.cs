/*
 * Shows the rarity badge for a lineup entry by turning on the one image that matches the given
 * rarity and turning the other three off.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    public class GachaLineupRarityScrollPanel : IconBase
    {
        [SerializeField] private Image RarityImageUr;
        [SerializeField] private Image RarityImageSsr;
        [SerializeField] private Image RarityImageSr;
        [SerializeField] private Image RarityImageR;

	    public Task LoadRarityIcon(Rarity rarity)
	    {
		    // Values other than R, SR, SSR and UR leave all four images hidden. The work is
		    // synchronous, so the returned task is already complete.
		    this.RarityImageR.gameObject.SetActive(rarity == Rarity.R);
		    this.RarityImageSr.gameObject.SetActive(rarity == Rarity.SR);
		    this.RarityImageSsr.gameObject.SetActive(rarity == Rarity.SSR);
		    this.RarityImageUr.gameObject.SetActive(rarity == Rarity.UR);

		    return Task.CompletedTask;
	    }

	    protected override void OnSelect()
	    {
	    }

	    protected override void OnUnselect()
	    {
	    }
    }
}
