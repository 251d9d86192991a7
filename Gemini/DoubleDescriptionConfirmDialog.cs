/*
 * A confirmation dialog that shows a title and two description texts, carrying OK and close
 * callbacks and a button type (Enhance or Sell) in its show parameter. Deploy builds the panel
 * once from the prefab. Show only stores the parameter. Refresh is what pushes the stored
 * parameter into the panel, so a caller must call it after both deploy and show. Hiding runs the
 * close callback from the last stored parameter.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// ２つ説明書きのあるダイアログ
    /// </summary>
    public class DoubleDescriptionConfirmDialog : DialogComponentBase<DoubleDescriptionConfirmDialog.ShowParameter>
    {
        /// <summary>
        /// Every property is get-only and set in the constructor, so a parameter cannot change
        /// after it is built; pass a new one to show different content.
        /// </summary>
        [Serializable]
        public class ShowParameter
        {
            public enum ExecuteButtonType
            {
                Enhance,
                Sell,
            }
            public Action OnOk { get; }
            public Action OnClose { get; }
            public string titleText { get; }
            public string firstDescription { get; }
            public string secondDescription { get; }
            public ExecuteButtonType executeButtonType { get; }

            public ShowParameter(
                Action onOk,
                Action onClose,
                string titleText,
                string firstDescription,
                string secondDescription,
                ExecuteButtonType executeButtonType
                )
            {
                OnOk = onOk;
                OnClose = onClose;
                this.titleText = titleText;
                this.firstDescription = firstDescription;
                this.secondDescription = secondDescription;
                this.executeButtonType = executeButtonType;
            }
        }
        /// <summary>
        /// Used both as the object Deploy is called on and as the source it clones; the clone is
        /// kept in _panel.
        /// </summary>
        [SerializeField] DoubleDescriptionConfirmDialogPanel panelPrefab;
        
        private DoubleDescriptionConfirmDialogPanel _panel;
        private ShowParameter _parameter;

        /// <summary>
        /// Needs OnDialogDeploy to have set _panel, or this throws a NullReferenceException.
        /// Showing alone does not update the panel; the parameter from OnDialogShow reaches it only
        /// through this call.
        /// </summary>
        public void Refresh()
        {
            _panel.Refresh(_parameter);
        }
        protected override void OnDialogShow(ShowParameter parameter)
        {
            _parameter = parameter;
        }

        protected override void OnDialogHide()
        {
            // Both null checks let a hide that comes before any show, or a parameter with no close
            // callback, pass without error.
            _parameter?.OnClose?.Invoke();
        }

        protected override async Task OnDialogDeploy()
        {
            // The panel is built on the first deploy only; later deploys reuse the same instance.
            if(_panel == null)
            {
                _panel = await panelPrefab.Deploy(panelPrefab, this, new LayoutOption());
            }

        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
