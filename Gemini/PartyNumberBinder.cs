/*
 * Shows the input field's placeholder only while the typed text is empty, checking again each time
 * editing ends.
 */
namespace Gemini
{
    using Gemini.Party;
    using UniRx;
    using UniRx.Triggers;
    using UnityEngine;
    using UnityEngine.UI;

    public class PartyNumberBinder : MonoBehaviour
    {
        [SerializeField]
        private InputField inputField;

        [SerializeField]
        private Text inputText;

        [SerializeField]
        private Text placeHolder;

        [SerializeField]
        private Button leftButton;

        [SerializeField]
        private Button rightButton;

        public void Bind(SceneModel model)
        {
            // Each Bind call adds another subscription. AddTo ties them to the input field
            // object's lifetime.
            inputField
                .OnEndEditAsObservable()
                .Subscribe(str =>
                {
                    ShowPlaceHolder();
                })
                .AddTo(inputField);

            leftButton
                .OnClick(_ => {});


            rightButton
                .OnClick(_ => {});

        }

        private void ShowPlaceHolder()
        {
            // The placeholder is active only when the text is empty. Any typed character hides it.
            placeHolder.gameObject.SetActive(inputText.text.Length <= 0);
        }
    }

}
