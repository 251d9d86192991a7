/*
 * A UI label that switches between party and enemy styling and animates its anchored position and
 * canvas group alpha toward targets over given durations. SetPosition and SetAlpha each build a
 * curve from the current value and reset a timer. Update advances both timers by the UI time
 * node's delta and samples the curves. InitLabel must run first because it caches the
 * RectTransform that SetPosition and Update use.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
  public class MedalSkillLabel : MonoBehaviour
  {
    public RectTransform Rect { get; private set; }

    [SerializeField]
    CanvasGroup canvasGroup = default;

    [SerializeField]
    Text label = default;

    [SerializeField]
    UnitRarityIcon icon = default;

    public UnitRarityIcon Icon => icon;

    [SerializeField]
    Image monsterIcon = default;

    public Image MonsterIcon => monsterIcon;

    [SerializeField]
    Image partyBack = default;

    [SerializeField]
    Image enemyBack = default;

    // curve for position
    CurveUtil.Curve<Vector2> positionCurve;
    float positionTime = 0f;
    float positionDuration = 0f;

    // curve for alpha
    CurveUtil.Curve<float> alphaCurve;
    float alphaTime = 0f;
    float alphaDuration = 0f;

    public void InitLabel(string text, bool isEnemy)
    {
      partyBack.gameObject.SetActive(!isEnemy);
      icon.gameObject.SetActive(!isEnemy);

      enemyBack.gameObject.SetActive(isEnemy);
      monsterIcon.gameObject.SetActive(isEnemy);

      label.text = text;

      // The label starts fully transparent and stays hidden until SetAlpha fades it in.
      canvasGroup.alpha = 0f;

      Rect = GetComponent<RectTransform>();
    }

    public void SetPosition(Vector2 to, float duration)
    {
      // The start point is captured now, so calling SetPosition during a move continues from
      // wherever the label currently is.
      var from = Rect.anchoredPosition;
      positionCurve = new CurveUtil.Curve<Vector2>(t =>
      {
        return Vector2.Lerp(from, to, CurveUtil.CubicEaseInOut(t));
      });
      positionTime = 0f;
      // With a duration of zero or less, Update's guard never passes and the position stays
      // unchanged.
      positionDuration = duration;
    }

    public float Alpha => canvasGroup.alpha;

    public void SetAlpha(float to, float duration)
    {
      alphaCurve = CurveUtil.MakeLine(canvasGroup.alpha, to);
      alphaTime = 0f;
      alphaDuration = duration;
    }

    void Update()
    {
      if (positionCurve != null && this.positionTime < this.positionDuration)
      {
        this.positionTime += TimeNode.UI.Delta;
        // Clamping to 1 makes the final frame land exactly on the target. For example, with
        // duration 0.5 and positionTime 0.52, time is 1 and the curve returns the target position.
        var time = Mathf.Min(this.positionTime / this.positionDuration, 1.0f);
        Rect.anchoredPosition = this.positionCurve(time);
      }

      if (alphaCurve != null && this.alphaTime < this.alphaDuration)
      {
        alphaTime += TimeNode.UI.Delta;
        var time = Mathf.Min(this.alphaTime / this.alphaDuration, 1.0f);
        canvasGroup.alpha = alphaCurve(time);
      }
    }
  }
}
