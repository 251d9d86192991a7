/*
 * Turns five text fields for one emote slot into reactive values that the viewer main subscribes
 * to, and forwards the clear button as a signal. Initialize writes both the fields and the
 * properties from code. OnValueChanged parses the fields back after user edits.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Unit = UniRx.Unit;

namespace Gemini.ScenarioEditor.EmoteViewer
{
    public class ScenarioEmoteViewerInputController : MonoBehaviour
    {
        [SerializeField] private InputField UnitIdInput;
        [SerializeField] private InputField VariationInput;
        [SerializeField] private InputField ScaleInput;
        [SerializeField] private InputField OffsetXInput;
        [SerializeField] private InputField OffsetYInput;

        [NonSerialized] public ReactiveProperty<long> UnitId = new ReactiveProperty<long>();
        [NonSerialized] public ReactiveProperty<int> Variation = new ReactiveProperty<int>();
        [NonSerialized] public ReactiveProperty<float> Scale = new ReactiveProperty<float>();
        [NonSerialized] public ReactiveProperty<float> OffsetX = new ReactiveProperty<float>();
        [NonSerialized] public ReactiveProperty<float> OffsetY = new ReactiveProperty<float>();
        [NonSerialized] public Subject<Unit> OnClearSubject = new Subject<Unit>();

        public void Initialize(long unitId, int variation, float scale, float offsetX, float offsetY)
        {
            UnitIdInput.text = unitId.ToString();
            VariationInput.text = variation.ToString();
            ScaleInput.text = scale.ToString();
			OffsetXInput.text = offsetX.ToString();
			OffsetYInput.text = offsetY.ToString();
            UnitId.Value = unitId;
            Variation.Value = variation;
            Scale.Value = scale;
            OffsetX.Value = offsetX;
            OffsetY.Value = offsetY;
        }
        /// <summary>
        /// Called after an emote loads to reset only the scale to that unit's configured value,
        /// leaving the other fields as typed.
        /// </summary>
        public void Initialize(float scale)
        {
            ScaleInput.text = scale.ToString();
            Scale.Value = scale;
        }

        public void OnValueChanged()
        {
            // A failed parse leaves the out value at zero, so an empty or non-numeric field
            // publishes 0; the viewer treats a scale of 0 as 100%.
            long.TryParse(UnitIdInput.text, out var unitId);
            UnitId.Value = unitId;

            int.TryParse(VariationInput.text, out var variation);
            Variation.Value = variation;

            float.TryParse(ScaleInput.text, out var scale);
            float.TryParse(OffsetXInput.text, out var offsetX);
            float.TryParse(OffsetYInput.text, out var offsetY);

            Scale.Value = scale;
            OffsetX.Value = offsetX;
            OffsetY.Value = offsetY;
        }

        public void OnClearClick()
        {
            // Each slot's subscriber in the viewer main unloads that slot's emote player.
            OnClearSubject.OnNext(Unit.Default);
        }
    }
}
