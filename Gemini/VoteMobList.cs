/*
 * Grid of mob vote cells that tracks every cell it creates so Clear can destroy them. AddIcon
 * parents each new cell under the grid layout group before awaiting its sprite load.
 * SetMessageText shows a mask and message area over the list, and Initialize only applies the
 * optional background sprite.
 */
using GeServerAgent.Model.Entity.ViewModel.Mob;
using Gemini.Vote;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class VoteMobList : MonoBehaviour
    {
        /// <summary>
        /// Every cell created by AddIcon since the last Clear.
        /// </summary>
        private List<VoteMobIcon> iconList = new List<VoteMobIcon>();

        [SerializeField]
        protected Sprite backgroundSprite = null;

        [SerializeField]
        protected Image backgroundImage = null;

        [SerializeField]
        private GameObject listAreaMask = null;

        [SerializeField]
        private Text listText = null;

        [SerializeField]
        private GameObject listTextArea = null;

        [SerializeField]
        private GridLayoutGroup group;

        [SerializeField]
        private VoteMobIcon iconPrefab;

        /// <summary>
        /// Turns the mask and text area on; nothing in this class turns them off again.
        /// </summary>
        public void SetMessageText(string text)
        {
            listAreaMask.SetActive(true);

            listText.text = text;

            listTextArea.SetActive(true);
        }

        public void Initialize()
        {
            var option = new ListLayoutOption();

            // Without a serialized background sprite the image keeps its own sprite.
            if (backgroundSprite != null)
            {
                backgroundImage.sprite = backgroundSprite;
            }
        }

        /// <summary>
        /// The cell is added to the grid and tracked before its sprite loads, so Clear called
        /// during the await also destroys that cell.
        /// </summary>
        public async Task<VoteMobIcon> AddIcon(MobEntity mob, long voteQuantity,VotePageModel model)
        {

            var icon = Instantiate(iconPrefab, group.transform);
            iconList.Add(icon);
            await icon.Initialize(mob, voteQuantity,model);

            return icon;
        }

        public void Clear()
        {
            // Cells already destroyed elsewhere compare equal to null under Unity's rules and are
            // skipped.
            foreach (var icon in iconList)
            {
                if (icon != null)
                {
                    Destroy(icon.gameObject);
                }
            }

            // Emptied after destroying, so a later Clear does not touch these cells again.
            iconList.Clear();
        }

    }
}
