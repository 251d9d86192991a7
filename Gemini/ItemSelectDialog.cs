/*
 * A dialog that shows a list of item icons with a title and a close button. Deploy builds the
 * panel once and wires its close button to Hide, and on screens wider than 16:9 it applies the
 * wide-screen scale each time it deploys. Show fills the list from the parameter when items are
 * given, then sets the title. The public list methods write straight into the panel's IconList, so
 * they need a prior deploy. AddIcon and InitializeList replace the whole list, while the AddList
 * overloads append one icon and return it for further setup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UniRx;

namespace Gemini
{

    /// <summary>
    /// <para>1つまたは複数のアイテムリストを表示する</para>
    /// </summary>
    public class ItemSelectDialog : DialogComponentBase<ItemSelectDialog.ShowParameter>
    {
        [Serializable]
        public class ShowParameter
        {
            public string Title { get; }
            public List<BaseItemEntity> Items { get; }

            /// <summary>
            /// The item list is kept by reference; nothing is copied.
            /// </summary>
            public ShowParameter(List<BaseItemEntity> items, string title = "アイテム選択")
            {
                Items = items;
                Title = title;
            }
            /// <summary>
            /// Leaves Items null, and OnDialogShow then keeps the current list. Callers can fill it
            /// later through AddList.
            /// </summary>
            public ShowParameter(string title = "アイテム選択")
            {
                Title = title;
            }
        }

        public ItemSelectDialogPanel DialogPanel => _dialogPanel;
        [UnityEngine.SerializeField] protected ItemSelectDialogPanel dialogPanelPrefab;

        protected ItemSelectDialogPanel _dialogPanel;

        protected override async Task OnDialogDeploy()
        {
            if (_dialogPanel == null)
            {
                _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this, new LayoutOption());

                //閉じるボタン押したときの処理
                _dialogPanel.CloseButton.OnClick(v =>
                {
                    // Registered only when the panel is first built, so the handler is not added
                    // twice on redeploy.
                    Hide();
                });
            }

            // ワイド画面の場合は、画像を縦に配置した後拡大調整する必要があるため、
            // ここで縦の大きさに倍率を調整している
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                _dialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
        }

        /// <summary>
        /// 指定したアイテムでリストの要素を初期化する
        /// </summary>
        public void InitializeList(List<BaseItemEntity> items)
        {
            // Goes through AddIcon, which clears first, so this replaces the list rather than
            // extending it.
            AddIcon(items);
        }

        /// <summary>
        /// すべてのリストを削除する
        /// </summary>
        public void ClearList()
        {
            _dialogPanel.IconList.Clear();
        }

        /// <summary>
        /// リストをクリアしてアイコンを追加する
        /// </summary>
        public void AddIcon(List<BaseItemEntity> iconList)
        {
            // Clearing first makes repeated calls idempotent. For example, two calls with three
            // items each leave three icons, not six.
            _dialogPanel.IconList.Clear();
            foreach (var icon in iconList)
            {
                _dialogPanel.IconList.AddIcon(icon);
            }
        }
        /// <summary>
        /// 一つ分のリスト項目を新しく作成しリストの末尾に追加します
        /// </summary>
        public ItemSelectIcon AddList(BaseItemEntity item, string key = "")
        {
            // The key defaults to an empty string when the caller gives none.
            return _dialogPanel.IconList.AddIcon(item, key);
        }

        /// <summary>
        /// 一つ分のリスト項目を新しく作成しリストの末尾に追加します
        /// </summary>
        public ItemSelectIcon AddList(BaseItemEntity item, string numInfo, string numText, string key = "")
        {
            var icon = AddList(item, key);
            // Builds the icon through the other overload first, then turns on its number display
            // with the given info and text.
            icon.SetNumInfo(true, numInfo, numText);

            return icon;
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameter args)
        {
            // A null Items leaves the current icons in place; an empty list still clears them.
            if (args.Items != null)
            {
                InitializeList(args.Items);
            }

            // The title is set after the list, and it comes from the constructor default when the
            // caller gave none.
            _dialogPanel.Title = args.Title;
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
