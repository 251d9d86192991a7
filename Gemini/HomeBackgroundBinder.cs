/*
 * Shows the home model's background sprite once its resource finishes loading, and sizes the image
 * to its parent using the texture's width-to-height ratio.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Gemini;

namespace Gemini
{
    public class HomeBackgroundBinder : DefaultBinder
    {
        [SerializeField] private Image backgroundImage;

        public override void Bind(SceneModel model)
        {
            var home = model.FindModel<HomeModel>();

            home.OnLoadResource.Subscribe(_ => {
                var sprite = home.Resource.BackgroundSprite;
                // If no sprite is loaded, the image keeps its previous sprite.
                if (sprite == null) return;
                backgroundImage.sprite = sprite;
                backgroundImage.rectTransform.StretchToParentPreserveAspect(((float)sprite.texture.width / sprite.texture.height));
            }).AddTo(Disposables);
        }
    }
}
