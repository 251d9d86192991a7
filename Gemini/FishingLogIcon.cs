/*
 * Shows a single log message: Refresh passes the string to Initialize, which writes it into the
 * log text, and the selection hooks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FishingLogIcon : IconBase
    {
        [SerializeField]
        private Text log;

        public void Refresh(string msg)
        {
            Initialize(msg);
        }

        private void Initialize(string msg)
        {
            log.text = msg;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
