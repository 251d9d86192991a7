/*
 * Fills the battle-map menu with gold, turn, treasure-box and support counts plus one icon per
 * acquired material, and wires the exit, close and support buttons. While deployed it pauses the
 * battle map and battle models, and it unpauses them on undeploy. Initialize runs on every show
 * and first destroys the icons left from the previous show. Exit and close both await the
 * callbacks given in the args, but only close also hides the dialog.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleMapMenuDialogPanel : DialogPanelBase<BattleMapMenuDialog, BattleMapMenuDialog.DialogArgs>
    {
        [SerializeField] private Button _exitButton;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _supportButton;
        [SerializeField] private Text _goldText;
        [SerializeField] private Text _turnText;
        [SerializeField] private Text _treasureBoxCountText;
        [SerializeField] private Text _supportCountText;
        [SerializeField] private GameObject _scrollViewArea;
        [SerializeField] private ScrollRect iconScrollRect;
        [SerializeField] private Text iconEmptyText;
        [SerializeField] private UnitIconListDialog unitIconListDialogPrefab;
        private string title = "メニュー";
        private List<GameObject> iconList = new List<GameObject>();



        public override bool UseDialogFrame => true;

        private BattleMapMenuDialog Parent => _parentDialog;
        private Func<Task> OnExit { get; set; }
        private Func<Task> OnClose { get; set; }

        /// <summary>
        /// When the battle map model's Paused is already true, it is left alone for both pausing
        /// and unpausing, while the battle model is always set. Either model may be absent.
        /// </summary>
        private void SetPaused(bool paused)
        {
            var battleMapModel = this.SceneModel.FindModel<BattleMapModel>();
            if (battleMapModel != null)
            {
                if (battleMapModel.Paused == false)
                {
                    battleMapModel.PauseAll = paused;
                }
            }

            var battleModel = this.SceneModel.FindModel<BattleModel>();
            if (battleModel != null)
            {
                battleModel.PauseAll = paused;
            }
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            this.Title = title;

            SetPaused(true);

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            SetPaused(false);
        }

        public void Initialize(BattleMapMenuDialog.DialogArgs param)
        {
            var model = this.SceneModel.FindModel<BattleMapModel>();

            _scrollViewArea.gameObject.SetActive(param._isActiveActiveMaterialList);

            // Null entries are icons already destroyed elsewhere.
            foreach (var icon in iconList.Where(i => i != null))
            {
                Destroy(icon);
            }
            iconList.Clear();

            if (param.AcquiredTreasures != null)
            {
                _goldText.text = param.AcquiredTreasures.GoldQuantity.ToString();
                // Treasure boxes are counted here and left out of the icon list below.
                _treasureBoxCountText.text = param.AcquiredTreasures.GetTreasureCount(BattleMapTreasureType.宝箱).ToString();

                if (param._isActiveActiveMaterialList && model != null)
                {
                    // Creates one icon per non-box entry, ordered by treasure type.
                    foreach (var treasure in param.AcquiredTreasures.ItemList.Where(i => i.Treasure != BattleMapTreasureType.宝箱).OrderBy(i => i.Treasure))
                    {
                        var iconObj = new GameObject("icon");
                        iconObj.transform.SetParent(iconScrollRect.content);
                        iconObj.transform.localScale = Vector3.one;

                        var image = iconObj.AddComponent<Image>();
                        image.sprite = model.EventResource.GetTreasureIcon(treasure.Treasure);
                        image.preserveAspect = true;

                        iconList.Add(iconObj);
                    }

                    // Shown only when no icon was made, and updated only when the list is active
                    // and the battle map model exists.
                    iconEmptyText.gameObject.SetActive(!iconList.Any());
                }
            }

            _turnText.text = param.TotalTurn.ToString();
            OnExit = param.onExit;
            OnClose = param.onClose;

            {
                // Exit is disabled while a tutorial is active.
                bool interactable = true;
                interactable &= !TutorialInfo.Instance.IsTutorialActive();
                _exitButton.interactable = interactable;
            }

            _exitButton.OnClick(async _ =>
            {
                if (this.OnExit != null)
                {
                    await this.OnExit();
                }
            }, this);

            // Awaits the close callback before hiding, so the callback runs while the dialog is
            // still visible.
            _closeButton.OnClick(async _ =>
            {
                if (this.OnClose != null)
                {
                    await this.OnClose();
                }
                Parent.Hide();
            }, this);

            if (model != null)
            {
                var context = GeServerAgent.ServerProvider.Model.Quest.Context;
                // Dungeon and vs-numbers quests show 0 support units; otherwise the count comes
                // from the quest service's support unit list.
                if (context.IsDungeonQuest || context.IsVsNumbers)
                {
                    _supportCountText.text = "0";
                }
                else
                {
                    _supportCountText.text = QuestService.Instance.Context.SupportUnits.Count.ToString();
                }

                _supportButton.OnClick(async _ =>
                {
                    await ShowSupportUnitDialog();
                });
            }
            else
            {
                _supportCountText.text = "0";
            }

            // The support button is shown only when a battle map model exists.
            _supportButton.gameObject.SetActive(model != null);

        }

        private async Task ShowSupportUnitDialog()
        {
            // The null-forgiving operator only silences nullable warnings; it does not check the
            // result.
            var dialog = (await UnitIconListDialog.DeployAsDialog(unitIconListDialogPrefab, this))!;
            // Opens the unit list in battle mode for the current party, with an OnRefresh that
            // does nothing.
            dialog.Show(new UnitIconListDialog.ShowParameterType
            {
                OnRefresh = (UnitIcon icon) =>
                {
                },
                Mode = UnitIconListDialog.Mode.Battle,
                PartyNumber = QuestService.Instance.Context.PartyNo.Value,
                IsDungeon = GeServerAgent.ServerProvider.Model.Quest.Context.IsDungeonQuest,
                IsVsNumbers = GeServerAgent.ServerProvider.Model.Quest.Context.IsVsNumbers
            });
        }
    }
}
