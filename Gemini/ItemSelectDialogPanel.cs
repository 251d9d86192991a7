/*
 * The panel behind ItemSelectDialog, drawn inside the common dialog frame. On deploy it builds the
 * item list from the shared list prefab cache, sized to the ListFrame rectangle and placed under
 * it. It then exposes that list and the close button for the dialog to drive.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// アイテム選択ダイアログ
    /// </summary>
    public class ItemSelectDialogPanel : DialogPanelBase<ItemSelectDialog, ItemSelectDialog.ShowParameter>
    {
        public override bool UseDialogFrame => true;

        [SerializeField] protected RectTransform ListFrame;    //! リストを表示するフレーム

        [SerializeField] protected Button closeButton;

        protected ItemSelectList _iconList;

        public Button CloseButton => closeButton;
        public ItemSelectList IconList => _iconList;

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            //リストの作成
            var option = new ListLayoutOption
            {
                Width = (int)ListFrame.sizeDelta.x,
                Height = (int)ListFrame.sizeDelta.y,
                Fill = true,
                SpacingScrollbarForSide = 10,
                UseCenterAnchor = true
            };
            // Width and height come from ListFrame's sizeDelta cast to int, which truncates; a
            // 640.7 by 300.2 frame gives a 640 by 300 list. Fill, a 10-unit scrollbar side spacing
            // and a centre anchor are passed along with them.
            _iconList = await SingletonMonoBehaviour<Resource.Cache.ListPrefabCache>.Instance.DeployItemSelectList(this, option, ListFrame);
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
