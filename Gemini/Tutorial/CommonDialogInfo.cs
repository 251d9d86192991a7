/*
 * Pairs a dialog title with a callback that takes a CommonDialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;

namespace Gemini.Tutorial
{
    public class CommonDialogInfo
    {
        public string DialogTitle { get; set; }
        public Action<CommonDialog> SendCommonDialog { get; set; }
    }
}
