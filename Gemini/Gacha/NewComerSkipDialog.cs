/*
 * Dialog with skip and cancel buttons. After Bind, skip invokes whatever OnClickSkipButton holds,
 * if anything, and cancel only deactivates the dialog's GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini.Gacha
{
    public class NewComerSkipDialog : MonoBehaviour
    {
        [SerializeField] private Button skipButton = default;
        [SerializeField] private Button cancelButton = default;

        public Action OnClickSkipButton { set; get; }

        public void Bind()
        {
            skipButton.OnClick(_ =>
            {
                OnClickSkipButton?.Invoke();
            });
            cancelButton.OnClick(_ =>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
