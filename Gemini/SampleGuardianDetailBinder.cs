/*
 * Binds a two-tab detail screen. It finds SampleUnitDetailModel, builds the status display, shows
 * the first sub-panel and wires each tab toggle to switch panels. Toggles and panel images are
 * matched by array position. currentListIndex records the panel on show, so picking the same tab
 * again plays no sound.
 */
namespace Gemini
{
  using System.Linq;
  using Gemini.Resource.Sound;
  using UnityEngine;
  using UnityEngine.UI;
  using UniRx;

  /// <summary>
  /// ガーディアン詳細
  /// </summary>
  public class SampleGuardianDetailBinder : DefaultBinder
  {
    [Header("Status")]
    // Infoパネル
    [SerializeField] private Text unitName;
    [SerializeField] private Text level;
    [SerializeField] private Text limitBreak;
    [SerializeField] private Text exp;
    [SerializeField] private Slider expSlider;

    // Statusパネル
    [SerializeField] private Text charaHp;
    [SerializeField] private Text charaAttack;
    [SerializeField] private Text charaDeffence;
    [SerializeField] private Text charaMove;

    // サブタブ(キャラクター情報 / 装備情報)
    [SerializeField] private Toggle[] unitDetailToggles = new Toggle[2];
    [SerializeField] private Image[] unitDetailRects = new Image[2];

    /// <summary>
    /// Position in unitDetailRects of the visible panel; only ShowUnitDetail writes it.
    /// </summary>
    private int currentListIndex;

    public override void Bind(SceneModel model)
    {
      var sample = model.FindModel<SampleUnitDetailModel>();

      this.GenerateStatus(sample);

      // Showing panel 0 before subscribing sets currentListIndex to 0, so a later on event from
      // the first toggle is ignored.
      this.ShowUnitDetail(0);

      for (int i = 0; i < this.unitDetailToggles.Length; i++)
      {
        // A for loop shares one variable across iterations, so each closure needs its own copy of
        // the index.
        var listIndex = i;

        // Only the switch to on is kept, so a toggle being turned off never changes the panel.
        this.unitDetailToggles[i].OnValueChangedAsObservable()
          .Where(b => b)
          .Subscribe(_ =>
          {
            if (this.currentListIndex == listIndex)
            {
              return;
            }

            AudioManager.Instance.PlaySe(SystemSE.Button, 1f);
            this.ShowUnitDetail(listIndex);
          })
          .AddTo(this.unitDetailToggles[i]);
      }
    }

    private void ShowUnitDetail(int index)
    {
      for (var i = 0; i < this.unitDetailRects.Length; i++)
      {
        // Only the panel at the given position stays active; an index outside the array hides
        // every panel.
        this.unitDetailRects[i].gameObject.SetActive(i == index);
      }

      this.currentListIndex = index;
    }

    /// <summary>
    /// ステータスを作る
    /// </summary>
    private void GenerateStatus(SampleUnitDetailModel model)
    {
    }
  }
}
