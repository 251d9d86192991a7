/*
 * Drives one place's world-space sprites: the facility image, the bare land shown when no facility
 * is visible, a balloon for a finished construction, and a level-up marker. UpdateForPlace stores
 * the place and sets all of them at once, loading the facility sprite asynchronously, so the image
 * can appear a little after the other parts. Update toggles the balloon and turns the sprites to
 * face the main camera every frame. IsBarron and IsLand let a raycast caller tell which sprite was
 * hit.
 */
using UniRx;
using UnityEngine;
using Gemini.Resource.Cache;
using UnityEngine.SceneManagement;

namespace Gemini
{
  public class HeadQuarterFacilityPlaceObject : MonoBehaviour
  {
    [SerializeField] SpriteRenderer image;
    [SerializeField] SpriteRenderer land;
    [SerializeField] SpriteRenderer balloon;
    [SerializeField] SpriteRenderer levelUp;
    
    public HeadQuarterPlace Place { get; set; }

    /// <summary>
    /// Compares the hit transform with the sprite's own transform, so a hit on a child object does
    /// not count.
    /// </summary>
    public bool IsBarron(RaycastHit hit)
    {
      return hit.transform == balloon.transform;
    }

    public bool IsLand(RaycastHit hit)
    {
      return hit.transform == land.transform;
    }

    public void UpdateForPlace(HeadQuarterPlace place)
    {
      Place = place;
      SetFacilityImage(place);
      SetFacilityActive(place.IsFacilityVisible);
      SetLandActive(!place.IsFacilityVisible);
      SetLevelUpNotifyActive(place.IsEnhanceable);
      SetColor(place.IsLocked ? Color.gray : Color.white);
    }

    public void SetLevelUpNotifyActive(bool enabled)
    {
      levelUp.gameObject.SetActive(enabled);
    }

    public void SetFacilityActive(bool enabled)
    {
      image.gameObject.SetActive(enabled);
    }

    public void SetLandActive(bool enabled)
    {
      land.gameObject.SetActive(enabled);
    }

    public void SetFacilityImage(HeadQuarterPlace place)
    {
      Observable.ReturnUnit()
        .Subscribe(async _ =>
        {
          // The image stays hidden when the place has no facility entity or the load returns no
          // sprite.
          Sprite sprite = null;
          if(place.FacilityEntity != null)
          {
            sprite = await FacilityImageSetting.LoadAsync(place.FacilityEntity.ImageResourceId);
          }

          if (sprite != null)
          {
            image.gameObject.SetActive(place.IsFacilityVisible);
            var texture = sprite.texture;
            // The new sprite covers the whole texture, with a bottom-centre pivot so the building
            // stands on its base.
            image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0));
          }
          else
          {
            image.gameObject.SetActive(false);
          }
            
           // 城 仕様対応
           image.gameObject.transform.localScale =
          ((place.Entity.FacilityId == 1010) ? 1.8f : 1f) * Vector3.one;
          }
        );
    }

    public void SetColor(Color color)
    {
      // Locked places tint both image and land gray. The balloon and level-up marker keep their
      // colours.
      image.color = land.color = color;
    }

    public void Update()
    {
      // バルーンの表示・非表示
      balloon.gameObject.SetActive(Place.IsFinished);

      // 施設画像がカメラに正対して表示されるように設定
      var targetNormal = Camera.main.transform.forward;
      var targetUpward = Camera.main.transform.up;
      // LookRotation along the camera's forward and up keeps the three sprites parallel to the
      // view plane. Update reads Place with no null check, so UpdateForPlace must run before the
      // first frame.
      var rotation = Quaternion.LookRotation(targetNormal, targetUpward);
      balloon.gameObject.transform.rotation =
      image.gameObject.transform.rotation =
      land.gameObject.transform.rotation =
      rotation;

    }
  }
}
