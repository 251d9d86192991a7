/*
 * A selectable list row that wraps an ItemIcon. Initialize creates the icon under itemIconRoot
 * through the shared prefab cache, fills the name, always shows the quantity and hides the number
 * info, blocker and selected label. Every optional part is null-checked before use. Click and
 * detail handlers are attached afterwards through SetButtonAction and SetDetailAction.
 */
using System;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Utility;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ItemSelectIcon : IconBase
    {
        [SerializeField]
        protected GameObject itemIconRoot;

        [SerializeField]
        protected Text itemName;

        [SerializeField]
        protected Text numInfo;

        [SerializeField]
        protected Text numText;

        [SerializeField]
        protected GameObject numRoot;

        [SerializeField]
        protected Button detailButton;

        public Button DetailButton
        {
            get { return detailButton; }
        }

        [SerializeField]
        protected GameObject blocker;

        [SerializeField]
        protected Text blockerMessage;

        [SerializeField]
        protected GameObject SelectedLabel;

        public void Initialize(BaseItemEntity item)
        {
            var icon = CommonComponentPrefabCache.Instance.MakeItemIcon(
                this.itemIconRoot.transform, item, false, true);
            // The inner icon's button is disabled, so clicks are handled by this row's own button
            // instead.
            icon.Refresh(item, false, false);

            // 所持数は常に表示
            icon.ShowItemQuantity(true);
            this.itemName.text = item.Name;
            SetNumInfo(false);
            SetBlocker(false);
            SetSelectedLabel(false);
        }

        public void SetNumInfo(bool isShow, string info = "", string num = "")
        {
            // When numRoot is missing, the texts are not touched either.
            if (this.numRoot != null)
            {
                this.numRoot.SetActive(isShow);
                this.numInfo.text = info;
                this.numText.text = num;
            }
        }

        public void SetBlocker(bool isBlock, string message = "")
        {
            if (this.blocker != null)
            {
                this.blocker.SetActive(isBlock);
                this.blockerMessage.text = message;
            }

            // Interactability is set even when no blocker object exists, so a blocked row stops
            // responding to clicks.
            IconButton.interactable = !isBlock;
        }

        public void SetSelectedLabel(bool isShow)
        {
            if (this.SelectedLabel != null)
            {
                this.SelectedLabel.SetActive(isShow);
            }
        }

        /// <summary>
        /// 詳細ボタンクリック時のイベント追加
        /// </summary>
        /// <param name="detailAction">イベント</param>
        public void SetDetailAction(Action detailAction)
        {
            // Does nothing when there is no detail button.
            this.DetailButton?.OnClick(button => { detailAction(); });
        }

        /// <summary>
        /// ボタンクリック時のイベント追加
        /// </summary>
        /// <param name="buttonAction">イベント</param>
        public void SetButtonAction(Action buttonAction)
        {
            // Does nothing when there is no icon button.
            this.iconButton?.OnClick(button => { buttonAction(); });
        }

        /// <summary>
        /// Selecting or unselecting has no visual effect on this row.
        /// </summary>
        protected override void OnSelect()
        {
            return;
        }

        protected override void OnUnselect()
        {
            return;
        }
    }
}
