/*
 * Builds the scrolling headquarters background. Bind shrinks the field image by fieldScale and
 * places one facility panel per place at scaled coordinates. It stacks the panels by height and
 * keeps them refreshed on both per-place and whole-list changes. Pressing the drag area clears the
 * selection, and dragging pans the field while keeping it inside its parent.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx.Triggers;
using Gemini.Resource.Cache;

namespace Gemini
{
  /// <summary>
  /// 拠点の背景
  /// </summary>
  public class HeadQuarterFieldLayer : DefaultBinder
  {
    [SerializeField] Image fieldImage;
    [SerializeField] Graphic dragArea;
    [SerializeField] RectTransform field => fieldImage.rectTransform;

    // View表示倍率
    float fieldScale = 0.7f;

    [SerializeField] HeadQuarterFacilityPanel facilityPanelPrefab;

    public override void Bind(SceneModel model)
    {
      var hq = model.FindModel<HeadQuarterModel>();

      // 背景を表示倍率に合わせる
      fieldImage.rectTransform.sizeDelta *= fieldScale;
      field.anchoredPosition = new Vector2(-90, -255);

      // 初期表示
      var panels = new List<HeadQuarterFacilityPanel>();
      foreach (var place in hq.Places)
      {
        var panel = Instantiate(facilityPanelPrefab, field);
        panel.Initialize(hq, place);
        // Place positions are scaled by fieldScale and 2048/5400. For example, (1000, 500) × 0.7 ×
        // 0.3793 ≈ (265.5, 132.7).
        panel.rectTransform.anchoredPosition = place.position * fieldScale 
          * 2048f 
          / 5400f;
        panels.Add(panel);

        // This subscription is tied to the panel's lifetime rather than the layer's Disposables.
        place.OnUpdateEntity.Subscribe(x => panel.UpdateFacility()).AddTo(panel);
      }

      // 見た目で縦に前後するため、ソートして上から順に重ねる
      foreach (var panel in panels.OrderBy(p => p.rectTransform.anchoredPosition.y))
      {
        // Panels are moved to first sibling in ascending y. The highest panel therefore ends up
        // first and is drawn behind, and the lowest is drawn in front.
        panel.rectTransform.SetAsFirstSibling();
      }

      // ビューを更新する
      hq.OnPlacesChanged.Subscribe(_ =>
      {
        panels.ForEach(p => p.UpdateFacility());
      }).AddTo(Disposables);

      // ドラッグ領域の押下で選択解除
      dragArea.OnPointerDownAsObservable()
        .Subscribe(d => hq.Select(null))
        .AddTo(Disposables);

      // ドラッグ領域の左ドラッグでスクロール
      dragArea.OnPointerMoveAsObservable()
        .Where(d => d.Dragging)
        .Subscribe(d => MoveField(d.DraggingDelta))
        .AddTo(Disposables);
    }

    /// <summary>
    /// スクロール差分分フィールドを移動する
    /// </summary>
    void MoveField(Vector2 delta)
    {
      var anchored = field.anchoredPosition + delta;
      var parent = field.parent as RectTransform;
      // Limits are min(parentWidth − fieldWidth, 0) and 0. For a 1000 parent and 1500 field, x
      // stays in [−500, 0]. A field no wider than its parent is pinned at 0.
      anchored.x = Mathf.Clamp(anchored.x, 
        Mathf.Min(parent.rect.width - field.rect.width, 0), 0);
      anchored.y = Mathf.Clamp(anchored.y, 
        Mathf.Min(parent.rect.height - field.rect.height, 0), 0);
      field.anchoredPosition = anchored;
    }
  }
}
