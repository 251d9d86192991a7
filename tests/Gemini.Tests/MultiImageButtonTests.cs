/*
 * Checks that turning a button's interactable flag off and on tints both its target Image and a
 * Text on a child object with the button's disabled and normal colors.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Gemini.Tests
{
    [Collection("EngineLoop")]
    public class MultiImageButtonTests
    {
        [Fact]
        public void MultiImageButtonTintsEveryGraphicUnderItsTargetWhenDisabledAndEnabled()
        {
            var go = new GameObject("button");
            var background = go.AddComponent<Image>();
            var labelObject = new GameObject("label");
            labelObject.transform.SetParent(go.transform);
            var label = labelObject.AddComponent<Text>();
            var button = go.AddComponent<MultiImageButton>();
            button.targetGraphic = background;

            // No frame runs between setting interactable and the asserts, so the tint has to land
            // at once.
            button.interactable = false;
            Assert.Equal(button.colors.disabledColor, background.color);
            Assert.Equal(button.colors.disabledColor, label.color);

            button.interactable = true;
            Assert.Equal(button.colors.normalColor, label.color);
            Object.DestroyImmediate(go);
        }
    }
}
