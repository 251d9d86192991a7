/*
 * Fills a medal's background, weapon icon, effect and frame images with sprites looked up by name
 * in the cached skill medal atlas. LoadSkillMedal and LoadBurstMedal fetch the entity at level 1
 * and hand it to LoadMedal, which does nothing if the entity or the atlas is missing. A sprite not
 * found in the atlas leaves that image's previous sprite in place, except that a missing effect
 * hides the effect image.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Utility;
using Gemini.Config;
using Gemini.Resource.Cache;
using static GeServerAgent.ServerProvider.Model;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Gemini
{
  /// <summary>
  /// バトルメダル画像
  /// </summary>
  public class SkillMedalImage : MonoBehaviour
  {
    [SerializeField]
    CanvasGroup canvasGroup = default;

    [SerializeField]
    Image background = default;

    [SerializeField]
    Image weapon = default;

    [SerializeField]
    Image effect = default;

    [SerializeField]
    Image frame = default;

    /// <summary>
    /// Burst 系のメダル枠を表示するか
    /// </summary>
    [SerializeField]
    Image burstFrame = default;

    /// <summary>
    /// スキルメダルを読み込む
    /// </summary>
    /// <param name="skillMedalId">スキルメダル ID</param>
    public void LoadSkillMedal(long skillMedalId)
    {
      // メダルは検索に使われないため Level は Optional
      LoadMedal(Medal.GetSkillMedal(skillMedalId, 1), false, false);
    }

    /// <summary>
    /// バーストメダルを読み込む
    /// </summary>
    public void LoadBurstMedal(long burstMedalId)
    {
      // メダルは検索に使われないため Level は Optional
      LoadMedal(Medal.GetBurstMedal(burstMedalId, 1), false, false);
    }

    public void LoadMedal(MedalEntity medalEntity, bool useFrameEffect = false, bool isGood = false)
    {
      if (medalEntity == null)
      {
        GeLogger.Warning("SkillMedalImage::LoadMedal / medalEntity == null");
        return;
      }

      var medalAtlas = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.SkillMedalAtlas;

      if (medalAtlas == null)
      {
        GeLogger.Warning("SkillMedalImage::LoadMedal / SpriteMedalAtlas == null");
        return;
      }

      var isBurst = medalEntity.IsBurstMedal;

      var backgroundSprite = medalAtlas.GetSprite(BattleMedalImageAtlasConfig.GetSkillMedalBackgroundName(medalEntity.BattleMedalType));
      var weaponSprite = medalAtlas.GetSprite(BattleMedalImageAtlasConfig.GetSkillMedalIconName(medalEntity.IconResourceId));
      // Only the first icon effect type is used. With none, FirstOrDefault yields the type's
      // default value, and whether its name is found in the atlas decides if the effect shows.
      var effectSprite = medalAtlas.GetSprite(BattleMedalImageAtlasConfig.GetSkillMedalEffectName(medalEntity.GetIconEffectTypes().FirstOrDefault()));

      if (backgroundSprite != null)
        background.sprite = backgroundSprite;

      if (weaponSprite != null)
        weapon.sprite = weaponSprite;

      if (effectSprite != null)
        effect.sprite = effectSprite;

      effect.gameObject.SetActive(effectSprite != null);
      // The frame sprite is chosen from isGood and the medal's own burst flag, independent of
      // useFrameEffect.
      SetMedalFrame(isGood, isBurst);
      // useFrameEffect shows exactly one of the two frames: the plain frame when false and the
      // burst frame when true. LoadSkillMedal and LoadBurstMedal both pass false, so they show the
      // plain frame.
      frame.gameObject.SetActive(!useFrameEffect);
      burstFrame.gameObject.SetActive(useFrameEffect);
    }

    private void SetMedalFrame(bool isGood, bool isBurst)
    {
      // The atlas is fetched and null-checked again here, so this method can be called on its own;
      // a missing atlas or sprite leaves the frame sprite unchanged.
      var medalAtlas = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.SkillMedalAtlas;

      if (medalAtlas == null)
        return;

      var frameSprite = medalAtlas.GetSprite(BattleMedalImageAtlasConfig.GetSkillMedalFrameName(isGood, isBurst));

      if (frameSprite != null)
        frame.sprite = frameSprite;
    }
  }
}
