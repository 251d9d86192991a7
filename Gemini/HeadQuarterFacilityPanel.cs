/*
 * Drives one facility button on the headquarters field for a single place. Initialize stores the
 * place, fills the visuals through UpdateFacility and wires the click to the model's select and
 * complete actions. It also subscribes to the model's select and deselect streams to toggle this
 * panel's outline. Update then polls the place every frame for the level-up and completed badges
 * and the construction progress bar. Update dereferences place without a null check, so Initialize
 * has to run first.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using UniRx.Triggers;
using UnityEngine.EventSystems;
using Gemini.Resource.Cache;

namespace Gemini
{
  public class HeadQuarterFacilityPanel : MonoBehaviour
  {
    /// <summary>
    /// このコンポーネントで表示する HeadQuarterPlace
    /// </summary>
    private HeadQuarterPlace place;

    /// <summary>
    /// このコンポーネントで表示する HeadQuarterPlace
    /// </summary>
    public HeadQuarterPlace Place { get { return place; } }

    /// <summary>
    /// 施設をクリックするためのボタン
    /// </summary>
    public Button facilityButton;

    /// <summary>
    /// 施設の画像
    /// </summary>
    public Image facilityImage;

    /// <summary>
    /// 選択中
    /// </summary>
    public Image facilityOutlineImage;

    /// <summary>
    /// レベルアップ可能なときに表示される
    /// </summary>
    public Image levelUpImage;

    /// <summary>
    /// 建設完了時に表示される
    /// </summary>
    public Image completedImage;

    /// <summary>
    /// コンポーネントの領域を示す
    /// </summary>
    public RectTransform rectTransform;
    public RectTransform nameRectTransform;
    public RectTransform limitRectTransform;

    /// <summary>
    /// 施設名
    /// </summary>
    public Text nameText;

    /// <summary>
    /// レベル
    /// </summary>
    public Text levelText;
    public Text limitText;

    /// <summary>
    /// アイコン画像
    /// </summary>
    public Image iconImage;

    /// <summary>
    /// 残り時間のバー
    /// </summary>
    public Slider limitSlider;
    public Image limitSliderFill;

    /// <summary>
    /// Sliderの色（進捗中）
    /// </summary>
    public Color progressColor;

    /// <summary>
    /// Sliderの色(完了済み)
    /// </summary>
    public Color completedColor;

    public void Initialize(HeadQuarterModel hq, HeadQuarterPlace place)
    {
      this.place = place;
      UpdateFacility();

      // Checks run in order. A finished construction is completed before selection is considered,
      // so clicking a finished place never selects it. A place that is neither finished nor
      // selectable does nothing.
      facilityButton.OnClick(b =>
      {
        if (place == null)
        {
          hq.Select(null);
        }
        else if (place.IsFinished)
        {
          hq.CompleteConstruction(place, false);
        }
        else if (place.IsSelectable)
        {
          hq.Select(place);
        }
      });

      // Events are filtered by reference to this panel's place, so only its outline toggles.
      // AddTo(this) ends both subscriptions when this GameObject is destroyed.
      hq.OnSelect
        .Where(p => p == place)
        .Subscribe(p => Select(true))
        .AddTo(this);

      hq.OnDeselect
        .Where(p => p == place)
        .Subscribe(p => Select(false))
        .AddTo(this);
    }

    public void Select(bool select)
    {
      facilityOutlineImage.gameObject.SetActive(select);
    }

    /// <summary>
    /// HeadQuarterFacilityPanel の情報を場所データから更新する
    /// </summary>
    public void UpdateFacility()
    {
      if (place.IsFacilityVisible)
      {
        iconImage.sprite = place.FacilityIcon;
        nameText.text = place.FacilityEntity.Name;
        levelText.text = place.IsLocked ? "未解放" : $"Lv. {place.Entity.FacilityLevel}";
      }

      nameRectTransform.gameObject.SetActive(place.IsFacilityVisible);

      levelUpImage.gameObject.SetActive(place.IsEnhanceable);

      facilityButton.interactable = !place.IsLocked;

      // Rebuilds the sprite with a bottom-centre pivot (0.5, 0) so the image grows upward from the
      // panel's anchor. A new Sprite is created on each call.
      facilityImage.sprite = Sprite.Create(place.FacilityImage.texture, place.FacilityImage.textureRect, new Vector2(0.5f, 0));
      facilityImage.SetNativeSize();

      facilityOutlineImage.sprite = facilityImage.sprite;
      facilityOutlineImage.SetNativeSize();
      // outline はシルエット画像なので、下端が一致しない。下端が一致するよう補正
      facilityOutlineImage.rectTransform.localPosition = new Vector2(0, facilityImage.rectTransform.rect.center.y);
    }

    void Update()
    {
      // The badges are polled here as well as in UpdateFacility, so they follow the place between
      // explicit refreshes.
      levelUpImage.gameObject.SetActive(place.IsEnhanceable);
      completedImage.gameObject.SetActive(Place.IsFinished);

      if (place.IsRunning)
      {
        var progress = place.Progress;
        //time textの更新
        var remaining = place.WaitingTime;
        // For example, 0 s or less shows "完成！". 90 s is over 60, so it shows "完成まで 00日00時間01分". 45
        // s shows "まもなく完成".
        var text = remaining.TotalSeconds <= 0
          ? "完成！"
          : remaining.TotalSeconds > 60
            ? "完成まで " + place.WaitingTime.ToString(@"dd'日'hh'時間'mm'分'")
            : "まもなく完成";

        limitSlider.value = progress;
        limitText.text = text;

        limitRectTransform.gameObject.SetActive(true);
        // The fill switches to completedColor once the slider value reaches 1.
        limitSliderFill.color = limitSlider.value >= 1 ? completedColor : progressColor;
      }
      else
      {
        limitRectTransform.gameObject.SetActive(false);
      }
    }
  }
}
