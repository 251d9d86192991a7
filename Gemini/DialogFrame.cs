/*
 * Deployable dialog frame that, on deploy, loads its mask, frame, title and texture sprites by
 * fixed names from the common component atlas. It exposes the title text and whether the title
 * area is shown. ShowWindowFrame swaps only the frame sprite to the plain window frame.
 */
using Gemini.Resource.Cache;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class DialogFrame : DeployableComponentBase
    {
        [SerializeField]
        private RectTransform dialogTitleRect = default;

        [SerializeField]
        private Text dialogTitle = default;

        [SerializeField]
        private Image maskImage = default;

        [SerializeField]
        private Image dialogFrameImage = default;

        [SerializeField]
        private Image titleImage = default;

        [SerializeField]
        private Image textureImage = default;


        public string Title
        {
            get
            {
                return this.dialogTitle.text;
            }
            set
            {
                this.dialogTitle.text = value;
            }
        }

        /// <summary>
        /// Reads activeSelf, so it reports this object's own flag even when a parent is inactive;
        /// setting it shows or hides the whole title rectangle, not just the text.
        /// </summary>
        public bool TitleVisibility
        {
            get
            {
                return this.dialogTitleRect.gameObject.activeSelf;
            }
            set
            {
                this.dialogTitleRect.gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// The sprites are assigned on every deploy, so a frame that is reused after
        /// ShowWindowFrame gets the dialog frame sprite back.
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            var atlas = SpriteAtlasCache.Instance.CommonComponentAtlas;

            this.maskImage.sprite = atlas.GetSprite("Common_Dialog_D01Mask");
            this.dialogFrameImage.sprite = atlas.GetSprite("Common_Dialog_D01frame");
            this.titleImage.sprite = atlas.GetSprite("Common_Dialog_D01title");
            this.textureImage.sprite = atlas.GetSprite("Common_Window_texture");

            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }

        /// <summary>
        /// 通常のフレーム見た目に変える(背景なし)
        /// </summary>
        public void ShowWindowFrame()
        {
            // Only the frame image changes; the mask, title and texture sprites keep what OnDeploy
            // set.
            var atlas = SpriteAtlasCache.Instance.CommonComponentAtlas;
            this.dialogFrameImage.sprite = atlas.GetSprite("Common_Window_Frame");
        }
    }
}
