/*
 * Grid panel that RaidDefeatDialog fills. It holds a title, two message lines and a list of
 * RaidDefeatIcon wrappers created under ParentIconRoot. AddIcon wraps an item icon with its reward
 * description, ClearIcon destroys the wrappers, and CheckGetItems reports whether any were added.
 * Deploy clears leftover icons and binds cancel to OnClose. Undeploy clears the icons and drops
 * the OnClose delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Raid;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Quest
{
    public class RaidDefeatGridDialogPanel : DialogPanelBase<RaidDefeatDialog, RaidDefeatDialog.DialogArgs>
    {
        [SerializeField]
        private Text dialogTitleText = default;
        [SerializeField]
        private Text message1 = default;
        [SerializeField]
        private Text message2 = default;
        [SerializeField]
        private Button cancelButton = default;

        [SerializeField]
        private RectTransform _parentIconRoot = default;

        /// <summary>
        /// アイコン生成親
        /// </summary>
        public RectTransform ParentIconRoot => _parentIconRoot;

        /// <summary>
        /// アイコンを作るプレハブ
        /// </summary>
        [SerializeField]
        private RaidDefeatIcon defeatIconPrefab = default;

        // 戦隊報告書に表示するアイテムのアイコン
        private List<RaidDefeatIcon> _defeatIconList = new List<RaidDefeatIcon>();

        /// <summary>
        /// RaidDefeatDialog assigns this on each show, and undeploy sets it to null; the cancel
        /// button awaits it.
        /// </summary>
        public System.Func<Task> OnClose;

        public string DialogTitle
        {
            get { return dialogTitleText.text; }
            set { dialogTitleText.text = value; }
        }

        public string Message1
        {
            get { return message1.text; }
            set { message1.text = value; }
        }

        public string Message2
        {
            get { return message2.text; }
            set { message2.text = " " + value; }
        }

        public void CheckGetItems(Action getItemCallBack = null, Action notItemCallBack = null)
        {
            // The branch depends on whether AddIcon has run since the last ClearIcon. Either
            // callback may be null and is then skipped.
            if (_defeatIconList.Count() > 0)
            {
                getItemCallBack?.Invoke();
            }
            else
            {
                notItemCallBack?.Invoke();
            }
        }

        /// <summary>
        /// ダイアログに与えられたコンテナを使用するかどうか
        /// ウィンドウ全体を使う際はfalse
        /// </summary>
        public override bool UseDialogFrame => false;

        /// <summary>
        /// 戦隊報告書のアイコンを生成
        /// </summary>
        public void AddIcon(RectTransform targetIcon, string description)
        {
            // Each call creates a new wrapper from the prefab and passes it the item icon and
            // description. The wrapper is added to the list so ClearIcon can destroy it later.
            var icon = Instantiate(defeatIconPrefab);
            icon.Set(targetIcon, description);
            (icon.transform as RectTransform).SetParent(_parentIconRoot, false);
            _defeatIconList.Add(icon);
        }

        /// <summary>
        /// 戦隊報告書のアイコンをクリア
        /// </summary>
        public void ClearIcon()
        {
            // Each slot is nulled before destruction. Unity's overloaded null check skips wrappers
            // that were already destroyed elsewhere, for example together with their parent.
            for (int i = 0; i < _defeatIconList.Count; ++i)
            {
                var icon = _defeatIconList[i];
                _defeatIconList[i] = null;

                if (icon != null && icon.gameObject != null)
                {
                    Destroy(icon.gameObject);
                }
            }

            _defeatIconList.Clear();
        }

        private void Bind(SceneModel model)
        {
            cancelButton.OnCancel(async _ =>
            {
                await OnClose();
            });
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Also clears on deploy, so the panel starts empty even if entries remain in the list.
            ClearIcon();
            Bind(deployer.SceneModel);

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            ClearIcon();
            OnClose = null;
        }
    }
}
