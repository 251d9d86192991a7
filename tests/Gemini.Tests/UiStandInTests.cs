using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Gemini.Tests
{
    [Collection("EngineLoop")]
    public class UiStandInTests
    {
        [Fact]
        public void MultiImageButtonTintsEveryGraphicUnderItsTargetAndClicks()
        {
            var go = new GameObject("button");
            var background = go.AddComponent<Image>();
            var labelObject = new GameObject("label");
            labelObject.transform.SetParent(go.transform);
            var label = labelObject.AddComponent<Text>();
            var button = go.AddComponent<MultiImageButton>();
            button.targetGraphic = background;
            int clicks = 0;
            button.onClick.AddListener(() => clicks++);
            var pointer = new PointerEventData(null) { button = PointerEventData.InputButton.Left };

            button.OnPointerDown(pointer);
            Assert.Equal(button.colors.pressedColor, background.color);
            Assert.Equal(button.colors.pressedColor, label.color);

            button.OnPointerUp(pointer);
            ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerClickHandler);
            Assert.Equal(1, clicks);
            Assert.Equal(button.colors.normalColor, label.color);

            button.interactable = false;
            ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerClickHandler);
            Assert.Equal(1, clicks);
            Assert.Equal(button.colors.disabledColor, label.color);
            Object.DestroyImmediate(go);
        }
    }
}
