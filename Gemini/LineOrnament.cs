/*
 * Deployable line decoration whose OnDeploy assigns the ornament and line sprites from the shared
 * common component atlas by name. The layout option and deployer are ignored, and OnUndeploy does
 * nothing, so the sprites stay assigned after undeployment.
 */
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class LineOrnament : DeployableComponentBase
    {
        /// <summary>
        /// タイトル
        /// </summary>
        [SerializeField]
        private Text title;
        public Text Title { get { return title; } }

        /// <summary>
        /// 装飾アイコン
        /// </summary>
        [SerializeField]
        private Image ornamentImage;

        /// <summary>
        /// 線アイコン
        /// </summary>
        [SerializeField]
        private Image lineImage;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            //テザ字素材
            var spriteAtlas = SpriteAtlasCache.Instance.CommonComponentAtlas;
            // Sprites are looked up by name on each deploy rather than cached on the component.
            ornamentImage.sprite = spriteAtlas.GetSprite("Common_line2_ornament");
            lineImage.sprite = spriteAtlas.GetSprite("Common_line2_Line");

            // No asynchronous work is done, so an already completed task is returned.
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
