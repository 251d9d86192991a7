/*
 * Shows a list title and count and lets the player switch quest difficulty. OnDeploy wires the two
 * buttons so a click writes Normal or Nightmare into the scene's QuestModel. SetDifficulty and
 * ShowDifficultyButton only change which objects are visible. Every difficulty reference is
 * null-checked, so a prefab can leave those parts out.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ListTitle : ListHeaderBase
    {


        [SerializeField]
        private Text title;
        /// <summary>
        /// Text, FontSize and CountText read and write the serialized Text components directly, so
        /// those references must be assigned.
        /// </summary>
        public string Text
        {
            get { return title.text; }
            set { title.text = value; }
        }
        public int FontSize
        {
            get { return title.fontSize; }
            set { title.fontSize = value; }
        }

        [SerializeField]
        private Animator countAnim;
        /// <summary>
        /// Only exposes the animator; nothing in this class plays it.
        /// </summary>
        public Animator CountAnim => countAnim;

        [SerializeField]
        private Text countText;

        public string CountText
        {
            get { return countText.text; }
            set { countText.text = value; }
        }

        [SerializeField]
        private GameObject hardBase;
        [SerializeField]
        private GameObject normalBase;
        [SerializeField]
        private Button normalButton;
        [SerializeField]
        private Button hardButton;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The model is looked up once per deploy and captured by both handlers, so a click
            // writes to the model found at deploy time.
            var quest = SceneModel.FindModel<QuestModel>();
            if (normalButton != null)
            {
                normalButton.OnClick(_ =>
                {
                    quest.Difficulty = StageDifficulty.Normal;
                });
            }
            if (hardButton != null)
            {
                hardButton.OnClick(_ =>
                {
                    quest.Difficulty = StageDifficulty.Nightmare;
                });
            }
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }

        /// <summary>
        /// Any difficulty other than Normal or Nightmare hides both bases.
        /// </summary>
        public void SetDifficulty(StageDifficulty difficulty)
        {
            if (normalBase != null)
            {
                normalBase.SetActive(difficulty == StageDifficulty.Normal);
            }
            if (hardBase != null)
            {
                hardBase.SetActive(difficulty == StageDifficulty.Nightmare);
            }
        }

        public void ShowDifficultyButton(bool show)
        {
            if (normalButton != null)
            {
                normalButton.gameObject.SetActive(show);
            }
            if (hardButton != null)
            {
                hardButton.gameObject.SetActive(show);
            }
        }
    }
}
