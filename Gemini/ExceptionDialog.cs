/*
 * Shows one error message with a title, an optional button label and a close callback. While the
 * dialog is already showing, further Show calls are ignored, so the first message stays.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ExceptionDialog : MonoBehaviour
    {
        [SerializeField] private Text title;
        [SerializeField] private Text message;
        [SerializeField] private Button closeButton;
        [SerializeField] private Text closeButtonLabel;

        private Action onClose;

        public void Show(string title, string message, Action onClose, string buttonLabel)
        {
            if (this.gameObject.activeSelf)
            {
                return;
            }

            this.title.text = title;
            this.message.text = message;
            this.onClose = onClose;

            // A null or empty label keeps whatever label the button already has.
            if (!string.IsNullOrEmpty(buttonLabel))
            {
                closeButtonLabel.text = buttonLabel;
            }

            closeButton.gameObject.SetActive(onClose != null);
            this.gameObject.SetActive(true);
        }

        public void Close()
        {
            // Without a callback the close button is hidden and Close leaves the dialog showing.
            if (onClose != null)
            {
                this.gameObject.SetActive(false);
                onClose();
            }
        }
    }
}
