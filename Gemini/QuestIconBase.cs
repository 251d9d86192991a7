/*
 * Base for quest list icons. It holds an Id, a Unique string and two blocker overlays, and lets a
 * list clone an icon or cover it with a message.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Gemini
{
	public abstract class QuestIconBase : IconBase
	{
		[SerializeField]
		protected Text blockerMessage;

		[SerializeField]
		protected Image blocker;

        [SerializeField]
        private Image blockerForVsNumbers;
        [SerializeField]
        private Text blockerForVsNumbersMessage;

        private long id;
		public long Id
		{
			get { return id; }
			set { id = value; }
		}

		public string Unique { get; set; }

		public abstract string GetIconKey();

		public QuestIconBase GetInstanceClone()
		{
			// Instantiate copies this icon's whole GameObject, with no parent given.
			return GameObject.Instantiate<QuestIconBase>(this);
		}

		protected override void OnSelect() { }

		protected override void OnUnselect() { }

		public void ActiveBlocker(string text, bool buttonState = false)
		{
			IconButton.interactable = buttonState;
			blocker.gameObject.SetActive(true);
			blockerMessage.text = text;
		}

        public void ActiveBlockerForVsNumbers(string text, bool buttonState = false)
        {
            // Spaces become non-breaking spaces so the label does not wrap between words. The
            // button becomes non-clickable whatever buttonState is.
            string Message = text.Replace(" ", "\u00A0");
            IconButton.interactable = false;
            blockerForVsNumbersMessage.text = Message;
            blockerForVsNumbers.gameObject.SetActive(true);
        }

        public void ActiveMessage(string text)
		{
			// The button is hidden and the blocker made fully transparent, so only the message
			// text shows over the icon.
			IconButton.gameObject.SetActive(false);
			blockerMessage.text = text;
			blocker.color = new Color(0f, 0f, 0f, 0f);
			blocker.gameObject.SetActive(true);
		}
	}
}
