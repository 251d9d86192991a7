/*
 * Vote cell for a mob showing name, description, vote points and an image. Initialize writes the
 * texts first and awaits the sprite from the page model last; Click passes the current image
 * sprite to OnClick.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using Gemini.Vote;
using GeServerAgent.Model.Entity.ViewModel.Mob;
using System.Threading.Tasks;

namespace Gemini
{
    public class VoteMobIcon : IconBase
    {
        [SerializeField]
        private Text pointText;

        [SerializeField]
        private Text mobName;

        [SerializeField]
        private Image mobImage;

        [SerializeField]
        private Text mobDescription;

        public System.Action<Sprite> OnClick { get; set; }


        public async Task Initialize(MobEntity mob, long quantity,VotePageModel model)
        {
            SetQuantity(quantity);
            mobName.text = mob.name;
            mobDescription.text = mob.description;
            // Until this await completes, mobImage keeps its previous sprite, and Click passes
            // that one.
            mobImage.sprite = await model.GetMobIconSprite(mob.resourcePath);
        }

        public void Click()
        {
            OnClick?.Invoke(mobImage.sprite);
        }

        /// <summary>
        /// Can be called again later to update only the points.
        /// </summary>
        public void SetQuantity(long quantity)
        {
            pointText.text = quantity.ToString();
        }

        protected override void OnSelect() { }

        protected override void OnUnselect() { }
    }
}
