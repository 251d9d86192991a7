/*
 * Shows raid reward reports one at a time in a single shared dialog. ShowDialog deploys the static
 * instance on first use, and Show then drives OnDialogShow. OnDialogShow takes the first entry
 * that has rewards from the args list and fills the grid panel's title, messages and item icons.
 * It also wires the panel's close handler. Closing either shows the next remaining entry, by
 * calling OnDialogShow again with new args, or hides the dialog. Hiding runs the caller's onHide
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Raid;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Quest
{
    public class RaidDefeatDialog : DialogComponentBase<RaidDefeatDialog.DialogArgs>
    {
        public class DialogArgs
        {
            /// <summary>
            /// OnDialogShow calls PopFirst on this same list, so a list the caller still holds is
            /// changed while reports are shown.
            /// </summary>
            public List<RaidRewardResult> RaidRewardResult { get; set; } = new List<RaidRewardResult>();
            public bool IsHome = false;
            public string Title = "レイドボス報酬";
            public Action onHide;
        }

        [SerializeField]
        private RaidDefeatGridDialogPanel dialogPanelPrefab;
        private RaidDefeatGridDialogPanel _dialogPanel;

        /// <summary>
        /// Static, so every ShowDialog call reuses one deployed instance. It is created only while
        /// this is null.
        /// </summary>
        private static RaidDefeatDialog _dialogInstance;
        private Action onHideCallback;

        internal MonoBehaviour Parent => Deployer as MonoBehaviour;

        public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
        {
            if (_dialogInstance == null)
            {
                _dialogInstance =
                    await SingletonMonoBehaviour<Resource.Cache.QuestComponentPrefabCache>.Instance.DeployRaidDefeatDialog(deployer);
            }

            // The dimmer is switched off on each call, even though OnDialogDeploy switches it on.
            _dialogInstance.Dimmer.Enabled = false;
            _dialogInstance.Show(args);
        }

        protected override void OnDialogShow(DialogArgs param)
        {
            onHideCallback = param.onHide;
            _dialogPanel.DialogTitle = param.Title;

            RaidRewardResult rewardResult = null;
            // Iterates a ToList snapshot because the source list is changed inside the loop, and
            // changing a List<T> while enumerating it directly throws. If PopFirst removes the
            // head, then for [A with no rewards, B, C] both A and B are removed, B is shown, and C
            // is left for the close handler.
            foreach (var reward in param.RaidRewardResult.ToList())
            {
                AlgoUtil.PopFirst(param.RaidRewardResult);

                if (reward.GetRewards().Any())
                {
                    rewardResult = reward;
                    break;
                }
            }

            // No entry had rewards, or the list was empty. Nothing is shown, and Hide also fires
            // the stored onHide.
            if (rewardResult == null)
            {
                Hide();
                return;
            }

            // At home the report names the player and the defeated boss; elsewhere a generic
            // reward-obtained message is used.
            if (param.IsHome)
            {
                _dialogPanel.Message1 = rewardResult.PlayerName + "さんが";
                _dialogPanel.Message2 = rewardResult.BossName + "を撃破しました。";
            }
            else
            {
                _dialogPanel.Message1 = "レイドボス報酬を";
                _dialogPanel.Message2 = "獲得しました。";
            }

            _dialogPanel.ClearIcon();

            var isLastAttack = false;

            // Adds one icon per item across all reward types, each labelled with its reward type.
            // A reward type not listed in the switch gets an empty label. Any LastAttack item sets
            // the flag that enlarges the grid cells below.
            foreach (var reward in rewardResult.GetRewards())
            {
                foreach (var item in reward.Value)
                {
                    var icon = SingletonMonoBehaviour<Resource.Cache.CommonComponentPrefabCache>
                        .Instance.MakeItemIcon(null, item);
                    icon.ShowItemQuantity();
                    icon.SetLimitedDate(item.StartAt, item.EndAt);
                    icon.gameObject.transform.localScale = new Vector3(0.73f, 0.73f, 0.73f);

                    string description = "";
                    switch (reward.Key)
                    {
                        case RaidRewardType.Defeat:
                            description = "撃破報酬";
                            break;
                        case RaidRewardType.Find:
                            description = "発見報酬";
                            break;
                        case RaidRewardType.Damage:
                            description = "ダメージ報酬";
                            break;
                        case RaidRewardType.LastAttack:
                            isLastAttack = true;
                            description = "ラストアタック報酬";
                            break;
                        case RaidRewardType.FriendBonus:
                            description = "オトモ報酬";
                            break;
                    }

                    _dialogPanel.AddIcon(icon.transform as RectTransform, description);
                }
            }

            // ラストアタック報酬が増えたら座標を変更
            if (isLastAttack)
            {
                var grid = _dialogPanel.ParentIconRoot.GetComponent<GridLayoutGroup>();
                grid.cellSize = new Vector2(140f, 147f);
                grid.spacing = new Vector2(15f, 10f);
            }

            // タップした時の処理（次の戦隊報告書がある場合は遷移）
            _dialogPanel.OnClose = async () =>
            {
                Resource.Sound.AudioManager.Instance.PlaySe(SystemSE.Button);
                if (param.RaidRewardResult.Any())
                {
                    var nextParam = new DialogArgs();
                    nextParam.RaidRewardResult.AddRange(param.RaidRewardResult);
                    nextParam.IsHome = param.IsHome;
                    nextParam.onHide = param.onHide;
                    
                    OnDialogShow(nextParam);
                }
                else
                {
                    Hide();
                }
            };

            // Only the no-item callback is given. If no icon was added, because every reward list
            // of the chosen result was empty, a non-home dialog hides at once, while the home
            // dialog stays open.
            _dialogPanel.CheckGetItems(null, () =>
            {
                if (param != null && !param.IsHome)
                {
                    Hide();
                }
            });
        }

        protected override void OnDialogHide()
        {
            // Runs the callback stored by the most recent show; when it is null nothing is called.
            onHideCallback?.Invoke();
        }

        protected override async Task OnDialogDeploy()
        {
            // The panel is deployed once and kept until OnDialogUndeploy drops the reference.
            if (_dialogPanel == null)
            {
                _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this, new LayoutOption());
            }

            if(ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                _dialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
            Dimmer.Enabled = true;
        }

        protected override void OnDialogUndeploy()
        {
            _dialogPanel = null;
        }
    }
}
