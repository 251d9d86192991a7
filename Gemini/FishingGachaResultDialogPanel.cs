/*
 * A panel that lists gacha results as wrapper icons under one root transform. AddIcon creates a
 * FishingGachaResultIcon, has it take in the given icon and caption, parents it under the root and
 * records it. ClearIcon destroys every recorded wrapper and empties the record. Deploy resizes the
 * panel for wide screens, clears leftovers and binds the cancel button. Undeploy clears again and
 * drops OnClose.
 */
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// ガチャ結果ダイアログ
    /// </summary>
    public class FishingGachaResultDialogPanel : DialogPanelBase<FishingGachaResultDialog, FishingGachaResultDialog.ShowParameter>
    {
        [SerializeField]
        private Text dialogTitleText;

        [SerializeField]
        private Button cancelButton;

        /// <summary>
        /// アイコンを並べる親
        /// </summary>
        [SerializeField]
        private RectTransform _parentIconRoot;

        [SerializeField]
        private FishingGachaResultIcon fishingGachaIconPrefab;

        public RectTransform ParentIconRoot => _parentIconRoot;

        public System.Func<Task> OnClose;

        /// <summary>
        /// 外部から指定されたダイアログの幅、高さ、色を指定するフレームで表示するかどうか.
        /// ダイアログの幅、高さ、色はDialogComponentSettingで指定している.
        /// </summary>
        public override bool UseDialogFrame => false;

        /// <summary>
        /// ユニットリストアイコン追加
        /// </summary>
        public void AddIcon(RectTransform targetIcon, string description)
        {
            var fishingGachaIcon = Instantiate(fishingGachaIconPrefab);
            fishingGachaIcon.Set(targetIcon, description);
            // With worldPositionStays set to false, the wrapper keeps its local transform values
            // relative to the root rather than its world position.
            fishingGachaIcon.transform.SetParent(_parentIconRoot, false);
            _fishingGachaIconList.Add(fishingGachaIcon);
        }

		public void ClearIcon()
		{
            for (int i = 0; i < _fishingGachaIconList.Count; i++)
            {
                var item = _fishingGachaIconList[i];
                // Each slot is nulled before its object is destroyed, and the list itself is
                // emptied only after the loop.
                _fishingGachaIconList[i] = null;
                // Entries that are null or already gone are skipped; the rest have their whole
                // GameObject destroyed.
                if (item != null && item.gameObject != null)
                {
                    Destroy(item.gameObject);
                }
            }
            _fishingGachaIconList.Clear();
        }

        private void Bind(SceneModel model)
        {
            cancelButton.OnClick(_ =>
            {
                // ダイアログを閉じる
                _parentDialog.GameObject.SetActive(false);
            });
        }

        /// <summary>
        /// パネルを展開するときに必要な初期化処理を非同期に行う
        /// </summary>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // 横長の解像度だった場合はスケールを大きくする
            ScreenUtil.TryResizeForWiderScreen(gameObject.transform);
            ClearIcon();
            Bind(deployer.SceneModel);
            return Task.CompletedTask;
        }

        /// <summary>
        /// このパネルが破棄されるときに必要な後処理を行う
        /// </summary>
        protected override void OnPanelUndeploy()
        {
            ClearIcon();
            OnClose = null;
        }

        private List<FishingGachaResultIcon> _fishingGachaIconList = new List<FishingGachaResultIcon>();
    }
}
