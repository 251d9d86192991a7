/*
 * Manages three front and three back character portrait slots for the scenario screen; slot
 * indices address both arrays in parallel. OnDeploy gives every image its own material with mono 0
 * and strength 0.05. It then orders front slots above back slots through per-image Canvas sorting
 * overrides. Every show or hide goes through ShowStandImage, which sizes the image from its
 * sprite's native size by the scenario config ratios and re-centres it. BehindStandImage moves a
 * front portrait into the matching back slot, and RemoveBack clears that slot again.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    /// <summary>
    /// 立ち絵登録用Panel
    /// </summary>
    public class ScenarioMainCharacterStandPanel : DeployableComponentBase
    {
        /// <summary>
        /// A slot passed to the public methods indexes both arrays, so it must be within range of
        /// each; an out-of-range slot throws IndexOutOfRangeException.
        /// </summary>
        [SerializeField] private Image[] standImages = new Image[3];
        [SerializeField] private Image[] backStandImages = new Image[3];
        /// <summary>
        /// Filled by SetSortingOrder during OnDeploy.
        /// </summary>
        private Canvas[] canvasGroup = new Canvas[3];
        public Image[] StandImages => standImages;
        public Image[] BackStandImages => backStandImages;
        public Canvas[] CanvasGroup => canvasGroup;

        /// <summary>
        /// 立ち絵表示
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="characterCol"></param>
        public void VisibleStandImage(int slot, Color characterCol)
        {
            ShowStandImage(StandImages[slot], characterCol, true);
        }

        /// <summary>
        /// 立ち絵非表示
        /// </summary>
        public void HideStandImage(int slot)
        {
            // default is transparent black. Since the image is being hidden, only the size and
            // position reset have a visible effect later.
            ShowStandImage(StandImages[slot], default, false);
        }

        /// <summary>
        /// 立ち絵非表示
        /// </summary>
        public void HideAllStand()
        {
            for (var i=0;i < StandImages.Length; i++)
            {
                ShowStandImage(StandImages[i], default, false);
            }

            for (var i = 0; i < BackStandImages.Length; i++)
            {
                ShowStandImage(BackStandImages[i], default, false);
            }
        }
        
        /// <summary>
        /// 背後の立ち絵を削除する
        /// </summary>
        /// <param name="slot"></param>
        public void RemoveBack(int slot)
        {
            ShowStandImage(BackStandImages[slot], Color.white, false);
            // Clearing the sprite keeps a later ShowStandImage from reactivating this slot,
            // because activation requires a sprite.
            BackStandImages[slot].sprite = null;
        }

        public void BehindStandImage(int slot)
        {
            if (StandImages[slot].sprite != null)
            {
                // A new Sprite object is made for the back slot, and the pivot is copied too so
                // the back image lines up with the front one.
                BackStandImages[slot].sprite = Instantiate(StandImages[slot].sprite);
                BackStandImages[slot].rectTransform.pivot = StandImages[slot].rectTransform.pivot;
                // The back image copies the front one's visibility, then its position, which the
                // show call zeroes. The front one is then hidden and emptied.
                ShowStandImage(BackStandImages[slot], Color.white, StandImages[slot].gameObject.activeSelf);
                BackStandImages[slot].rectTransform.anchoredPosition = StandImages[slot].rectTransform.anchoredPosition;
                ShowStandImage(StandImages[slot], Color.white, false);
                StandImages[slot].sprite = null;
            }
        }
        
        /// <summary>
        /// 立ち絵のサイズや色の調整
        /// </summary>
        /// <param name="standImage"></param>
        /// <param name="characterCol"></param>
        /// <param name="show"></param>
        private void ShowStandImage(Image standImage, Color characterCol, bool show)
        {
            if(standImage.gameObject.activeSelf != show)
            {
                // Activation also requires a sprite, so asking to show an empty slot leaves it
                // inactive.
                standImage.gameObject.SetActive(show && standImage.sprite != null);
            }

            // SetNativeSize sets sizeDelta to the sprite's pixel size, which the config ratios
            // then divide. For example, a 1000×2000 sprite with both ratios at 2 becomes 500×1000
            // before the uniform height-ratio scale is applied. This also runs for hidden images.
            standImage.SetNativeSize();
            standImage.color = characterCol;
            var standArea = standImage.GetComponent<RectTransform>();
            var areaSize = standArea.sizeDelta;
            areaSize.x = areaSize.x / Gemini.Config.ScenarioConfig.RatioStandPositionX;
            areaSize.y = areaSize.y / Gemini.Config.ScenarioConfig.RatioStandPositionY;
            standArea.sizeDelta = areaSize;
            standArea.transform.localScale = Vector3.one * Gemini.Config.ScenarioConfig.BaseStandImageHeightRatio;
            // The anchored position is always zeroed, which overwrites a position copied in by
            // ReservCrossFade; BehindStandImage copies its position in after this call.
            standArea.anchoredPosition = new Vector2(0, 0);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void OnReset()
        {
            // Sprites are cleared before HideAllStand, so no slot can come back with a stale
            // picture.
            var allStandImages = new List<Image>();
            allStandImages.AddRange(standImages);
            allStandImages.AddRange(backStandImages);
            foreach (var standImage in allStandImages)
            {
                standImage.sprite = null;
            }
            HideAllStand();
        }

        /// <summary>
        /// Deploy時の初期処理
        /// </summary>
        /// <param name="deployer"></param>
        /// <param name="layoutOption"></param>
        /// <returns></returns>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            var allStandImages = new List<Image>();
            allStandImages.AddRange(standImages);
            allStandImages.AddRange(backStandImages);
            foreach (var standImage in allStandImages)
            {
                // Each image gets its own material copy, so the shader values set per slot do not
                // spread through the shared asset.
                var mat = Instantiate( standImage.material );
                standImage.material = mat;
                SetMatValue(standImage.material, 0, 0.05f);
            }

            // Front slots get orders 5, 4 and 3, and back slots get 4, 3 and 2. Front slot i
            // therefore always sorts one above back slot i.
            SetSortingOrder(standImages, 5);
            SetSortingOrder(backStandImages, 4);
            
            return Task.CompletedTask;
        }

        private void SetSortingOrder(Image[] images,int startOrder)
        {
            var currentOrder = startOrder;
            for (var i=0; i<images.Length; i++)
            {
                // Every image needs a Canvas component. Without one, GetComponent returns null and
                // the next line throws.
                var manager = images[i].gameObject.GetComponent<Canvas>();
                manager.overrideSorting = true;
                manager.sortingOrder = currentOrder;
                currentOrder--;
                CanvasGroup[i] = manager;
            }
        }


        private void SetMatValue(Material mat,float mono,float sepia)
        {
            // Unity ignores a property name the shader lacks, so a mismatch here has no visible
            // effect and raises no error.
            mat.SetFloat("_Mono", mono);
            mat.SetFloat("_Strength", sepia);
        }

        /// <summary>
        /// Undeploy時の破棄処理
        /// </summary>
        public override void OnUndeploy()
        {
        }

        /// <summary>
        /// クロスフェード用
        /// </summary>
        public void ReservCrossFade(int slot)
        {
            // Only the position is copied; the back slot's sprite, colour and visibility are left
            // as they are.
            BackStandImages[slot].rectTransform.anchoredPosition = StandImages[slot].rectTransform.anchoredPosition;
        }
	}
}
