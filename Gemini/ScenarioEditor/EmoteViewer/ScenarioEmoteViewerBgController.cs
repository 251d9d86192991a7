/*
 * Loads a background image named by the text field into the Image and resizes it to the sprite's
 * native size. Any exception from creating or loading the setting is discarded, so a bad name
 * produces no error.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.ScenarioEditor.EmoteViewer
{
    public class ScenarioEmoteViewerBgController : MonoBehaviour
    {
        [SerializeField] private InputField ResourceName;
        [SerializeField] private Image Background;

        public void OnValueChanged()
        {
            // The returned task is not awaited, so this handler returns before loading finishes.
            Load(ResourceName.text);
        }

        public async Task Load(string resourceName = null)
        {
            if (resourceName == null)
            {
                resourceName = ResourceName.text;
            }
            try
            {
                var bgSetting = BackgroundImageSetting.CreateInstance(resourceName);

                await bgSetting.LoadTo(Background, true);
                Background.SetNativeSize();
            }
            catch (Exception)
            {
            }
        }
    }
}
