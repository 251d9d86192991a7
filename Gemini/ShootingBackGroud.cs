/*
 * Scrolls a background through an Animator. Init loads a sprite by resource path in a coroutine
 * and puts the same sprite on the main and sub images. Each frame, Update freezes the animator
 * unless scrolling has been enabled and the manager reports the game started, not paused and not
 * ended. Otherwise it sets the animator speed from the manager's config.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Gemini
{
    public class ShootingBackGroud : MonoBehaviour
    {
        [SerializeField]
        public ShootingManager _manager = null;
        [SerializeField]
        public Animator animator = null;
        [SerializeField]
        public Image image = null;
        public Image subImage = null;
        private bool isScroll;

        public IEnumerator Init(string resourcePath)
        {
            // A null path ends the coroutine at once and leaves both images unchanged.
            if (resourcePath == null) { yield break; }
            var bgSetting = BackgroundImageSetting.CreateInstance(resourcePath);
            yield return StartCoroutine(bgSetting.LoadOnCoroutine(true));
            image.sprite = bgSetting.GetCachedSprite();
            subImage.sprite = bgSetting.GetCachedSprite();
        }

        private void Update()
        {
            // The animator's speed is zeroed every frame any of these conditions holds, so pausing
            // stops the scroll without changing animator state.
            if (!isScroll || _manager.isPause || !_manager.isStart || _manager.isEnd)
            {
                animator.speed = 0; return;
            }

            animator.speed = _manager.config.backGroundScrollSpeed;
        }

        public void SetScrollMode(bool inputEnable)
        {
            isScroll = inputEnable;
            animator.speed = _manager.config.backGroundScrollSpeed;
            // The animator float stays at 1, so the pace is set only by animator.speed.
            animator.SetFloat("scrollSpeed", 1.0f);
        }
    }

}
