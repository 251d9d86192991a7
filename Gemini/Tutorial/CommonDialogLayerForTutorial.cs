/*
 * Relays CommonDialog instances in the tutorial: SendCommonDialog pushes a dialog to whatever is
 * subscribed to OnSendCommonDialog at that moment.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UniRx;

namespace Gemini.Tutorial
{
    public class CommonDialogLayerForTutorial
    {
        public List<GameObject> CommonDialogList { get; set; }

        /// <summary>
        /// A plain Subject keeps no history, so subscribers added after a send do not see that
        /// dialog.
        /// </summary>
        private Subject<CommonDialog> _sendCommonDialog = new Subject<CommonDialog>();
        public IObservable<CommonDialog> OnSendCommonDialog { get { return _sendCommonDialog; } }
        public void SendCommonDialog(CommonDialog dialog)
        {
            _sendCommonDialog.OnNext(dialog);
        }
    }
}
