/*
 * A window frame whose deploy fills its mask, frame and texture images from the common component
 * atlas and hides the extra image. SetAnotherImageSprite shows an optional sprite sized to its
 * rect. The previous sprite is destroyed whenever it is replaced or cleared, or when the window is
 * undeployed.
 */
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Gemini
{
    public class FrameWindow : DeployableComponentBase
    {
        [SerializeField] private Image maskImage;
        [SerializeField] private Image frameImage;
        [SerializeField] private Image textureImage;
        
        [SerializeField] private Image anotherImage;
        [SerializeField] private RectTransform maskArea;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            var atlas = SpriteAtlasCache.Instance.CommonComponentAtlas;
            maskImage.sprite = atlas.GetSprite("Common_Window_Mask");
            frameImage.sprite = atlas.GetSprite("Common_Window_Frame");
            textureImage.sprite = atlas.GetSprite("Common_Window_texture");
            
            anotherImage.gameObject.SetActive(false);
            return Task.CompletedTask;
        }
        
        public override void OnUndeploy()
        {
            DisposeAnotherImageSprite();
        }

        public void SetAnotherImageSprite(Sprite sprite)
        {
            // The old sprite is destroyed before the null check, so passing null both clears and
            // disposes it.
            DisposeAnotherImageSprite();
            if (null == sprite)
            {
                anotherImage.gameObject.SetActive(false);
                return;
            }
            // The image takes the sprite's rect size: a 200 by 100 region gives a 200 by 100
            // RectTransform.
            anotherImage.GetComponent<RectTransform>().SetSize(sprite.rect.size);
            anotherImage.sprite = sprite;
            anotherImage.gameObject.SetActive(true);
        }

        private void DisposeAnotherImageSprite()
        {
            if (null != anotherImage.sprite)
            {
                // Destroying the Sprite means this component owns any sprite handed to it; callers
                // should not reuse a sprite after replacing it.
                Object.Destroy(anotherImage.sprite);
                anotherImage.sprite = null;
            }
        }
    }
}
