/*
 * A remove button icon. Initialize loads the remove_button sprite from the icon atlas and hooks up
 * the button, and a tap calls OnClick with no argument.
 */
using System;
using Gemini.Resource.Cache;
using GeServerAgent.Utility;
using static GeServerAgent.ServerProvider;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class RemoveIcon : IconBase
    {
        [SerializeField]
        Image iconImage;

        private bool _binded;

        /// <summary>
        /// This is read at tap time, so it can be assigned or replaced after Initialize, and a null
        /// value makes the tap do nothing.
        /// </summary>
        public Action OnClick { get; set; }

        public void Initialize()
        {
            Bind();
        }

        /// <summary>
        /// Guarded so repeated Initialize calls set the sprite and click handler only once.
        /// </summary>
        private void Bind()
        {
            if (this._binded) return;
            this._binded = true;

            iconImage.sprite = SpriteAtlasCache.Instance.IconAtlas.GetSprite("remove_button");
            IconButton.OnClick(_ => OnClick?.Invoke());
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnSelect()
        {
            return;
        }

        protected override void OnUnselect()
        {
            return;
        }
    }
}
