/*
 * Draws a treasure box with separate closed and open images; Refresh shows only the image that
 * matches the given BoxState. The selection hooks do nothing.
 */
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FishingGachaTreasureIcon : IconBase
    {
        [SerializeField]
        private Image Close;

        [SerializeField]
        private Image Open;

        /// <summary>
        /// ボックスの状態
        /// </summary>
        public enum BoxState
        {
            Close,
            Open,
        }

        public void Refresh(BoxState state)
        {
            Close.gameObject.SetActive(state == BoxState.Close);
            Open.gameObject.SetActive(state == BoxState.Open);
        }

        private void Bind()
        {
        }

        public override void Dispose()
        {
            // This uses Unity's overloaded equality, which treats a destroyed object as null, so
            // base.Dispose runs only while this icon still exists.
            if (this != null)
            {
                base.Dispose();
            }
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
