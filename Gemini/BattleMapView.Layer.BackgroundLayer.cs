/*
 * Binds the battle map background image to the scene model. It registers a preload task that loads
 * the current map's background sprite, resizes the image to keep the texture's aspect ratio and
 * then shows it. It also cross-fades the image to each colour the map model publishes.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
  public class BattleMapBackgroundLayer : DefaultBinder
  {
    [SerializeField] Image background = null;

    public override void Bind(SceneModel model)
    {
      var map = model.FindModel<BattleMapModel>();
      var preloader = model.FindModel<BattleMapPreloader>();

      preloader.PushPreloader(async () =>
      {
        background.sprite = await BackgroundImageSetting.CreateInstance(map.Stage.CurrentMap.MapBackgroundResourceId).Load(isTemporaryCache: true);

        // Height is width times the texture's height over its width; a 1080-wide image with a
        // 2048×1024 texture becomes 540 tall.
        background.rectTransform.SetHeight(background.rectTransform.rect.width * background.sprite.texture.height / background.sprite.texture.width);

        background.color = Color.white;
      });

      map.OnChangeBackgroundColor.Subscribe(color =>
      {
        // Fades over 0.2 seconds ignoring time scale, and alpha is faded too.
        background.CrossFadeColor(color, 0.2f, true, true);
      }).AddTo(Disposables);
    }
  }
}
