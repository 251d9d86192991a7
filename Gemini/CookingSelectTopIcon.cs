/*
 * Icon whose button click is forwarded to the OnClick action, wired up by Initialize.
 */
using System;
using UnityEngine.UI;

namespace Gemini
{
    public class CookingSelectTopIcon : IconBase
    {
        bool _binded;
        public Action OnClick { get; set; }

        public void Initialize()
        {
            Bind();
        }

        /// <summary>
        /// The flag stops repeated Initialize calls from adding more listeners. OnClick is read on
        /// each click, so it can be replaced later, and a null action is skipped.
        /// </summary>
        void Bind()
        {
            if (_binded)
            {
                return;
            }
            _binded = true;

            IconButton.OnClick(_ =>
            {
                OnClick?.Invoke();
            });
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnSelect() { }

        protected override void OnUnselect() { }
    }
}
