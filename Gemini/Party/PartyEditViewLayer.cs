/*
 * The party-edit page layer builds two panels on first entry and wires their buttons to server
 * operations. On first entry it deploys the edit command panel from its serialized prefab and
 * connects its buttons to confirmation, dissolution, copy and auto-organize dialogs. It then
 * resets the active party number to 1, deploys the party panel and connects squad-member, guardian
 * and unit-change events to edit dialogs. Most successful edits end in OnEditFix, which reloads
 * squads from PageModel.PartyEditModel and refreshes the support units and total power on
 * PartyPanel. Later entries skip both deployments and only recompute total power before
 * reassigning the leader-change voice callback.
 */
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using Gemini.Party;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using System;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;


namespace Gemini.Party
{
    /// <summary>
    /// パーティー編成ページのViewLayer
    /// </summary>
    public class PartyEditViewLayer : PageViewLayerBase<PartyPageModel>
    {
        /// <summary>
        /// 本体
        /// </summary>
        public PartyPanel PartyPanel { get; private set; }

        /// <summary>
        /// 編集コマンド
        /// </summary>
        public EditCommandPanel EditCommandPanel { get; private set; }

        /// <summary>
        /// 共通
        /// </summary>
        public override SceneFlag MySceneFlag => SceneFlag.PartyEdit;

        /// <summary>
        /// レイヤーフラグ
        /// </summary>
        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.PartyEditMain;

        /// <summary>
        /// レイヤーフラグ郡
        /// </summary>
        public override ViewLayerFlagName[] MyLayerFlagNames { get; } = {
            ViewLayerFlagName.PartyEditMain,
            ViewLayerFlagName.PartyGuestEditMain,
        };

        /// <summary>
        /// UIシーンタイプ
        /// </summary>
        protected override UiSceneType? MySceneType => PageModel?.TabMenu?.CurrentTab == PartyTabType.GuestEdit
            ? UiSceneType.PARTY_EDIT_GUEST
            : UiSceneType.PARTY_EDIT_PLAYER;

        /// <summary>
        /// ページタイプ
        /// </summary>
        protected override DestinationPageType MyPageType => DestinationPageType.PARTY_EDIT;

        /// <summary>
        /// Prefab assigned in the Inspector; OnEnterViewLayer deploys it once and keeps the
        /// instance in PartyPanel.
        /// </summary>
        [SerializeField]
        private PartyPanel partyPanelPrefab;

        /// <summary>
        /// Prefab for the command panel; deployed once and stored in EditCommandPanel.
        /// </summary>
        [SerializeField]
        private EditCommandPanel editCommandPanelPrefab;

        /// <summary>
        /// バインド処理
        /// </summary>
        protected override void ViewLayerBind(SceneModel model)
        {
            // The binder receives both the layer and its page model, so it can reach the panels
            // exposed through the public properties.
            var binder = new PartyEditBinder(this, PageModel);
            binder.Bind();
        }

        /// <summary>
        /// ページ開始処理
        /// </summary>
        protected override Task OnEnterPage(bool isFirstEnter)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// ページ終了処理
        /// </summary>
        protected override Task OnLeavePage()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// docment 処理はArgumentがなくてもいいのでAdd
        /// </summary>
        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            // The received flag is stored on the page model, which lets it tell which of the two
            // flags in MyLayerFlagNames opened this layer.
            PageModel.CurrentViewLayer = receivedViewLayerFlag;
            // EditCommandPanelの表示
            if (null == this.EditCommandPanel)
            {
                // Default placement is a 532 left margin at unit scale; wider screens get a 565
                // margin and the wide-screen scale instead.
                var editCommandPanelLocalScale = Vector3.one;
                var option = new LayoutOption()
                {
                    MarginLeft = 532,
                    MarginBottom = 0,
                    UseBottomAnchor = true
                };
                if (ScreenUtil.ScreenIsWiderAspectThanDefault()) //ワイド画面
                {
                    option.MarginLeft = 565;
                    editCommandPanelLocalScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                }
                // Deploy returns the instance asynchronously, so the scale can only be applied
                // after the await.
                this.EditCommandPanel =
                    await this.editCommandPanelPrefab.Deploy(this.editCommandPanelPrefab, this, option);
                this.EditCommandPanel.transform.localScale = editCommandPanelLocalScale;

                // The async Task handlers are wrapped in lambdas so they can be assigned to the
                // panel's callback properties.
                this.EditCommandPanel.OnPartyBreakupButtonClick = async () => await OnPartyBreakupButtonClick();
                this.EditCommandPanel.OnPartyCopyButtonClick = async () => await OnPartyCopyButtonClick();

                // Captured by the local function below; each OnOk call overwrites it, and the
                // confirm callback reads whatever values it holds when the user confirms.
                var types = (Type1: default(OrganizationAttributeType), Type2: default(OrganizationAttributeType),
                    Type3: default(OrganizationConditionType));

                // Used as the OnOk delegate of PartyAutoDialog, which is why it is async void; any
                // failures inside the confirm callback go to the ExceptionHandler.
                async void OnPartyAutoOrganize(OrganizationAttributeType first, OrganizationAttributeType others,
                    OrganizationConditionType organizationType, bool with_support)
                {
                    types = (first, others, organizationType);
                    SceneModel.View.ShowConfirmDialog("パーティー自動編成", "パーティーを自動編成します。よろしいですか？",
                        async () =>
                        {
                            try
                            {
                                // 自動編成実行
                                var number = ServerProvider.Model.Party.ActivePartyNumber;
                                // Auto-organizes the active party with the chosen attributes
                                // first, then fills supports only when with_support is true, so
                                // both steps act on the same party number.
                                await ServerProvider.Model.Party.AutoOrganize(number, types.Type1, types.Type2,
                                    types.Type3);
                                if (with_support)
                                {
                                    // サポート
                                    await ServerProvider.Model.Party.AutoSupportTeam(number);
                                }

                                // Reloads squads and supports from the model so the panel shows
                                // the server's new line-up before the voice plays.
                                OnEditFix();

                                // After a player auto-organize the first squad's leader speaks.
                                PlaySquadLeaderVoice(1);
                                // The dialog is hidden only on success; on an exception it stays
                                // open.
                                PartyAutoDialog.HideDialog();
                            }
                            catch (Exception e)
                            {
                                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                            }
                        }, () => { });
                }

                // Cancel just hides the dialog; OK passes the selected attributes to
                // OnPartyAutoOrganize.
                this.EditCommandPanel.OnAutoOrganizeButtonClick = async () =>
                    await PartyAutoDialog.ShowDialog(
                        new PartyAutoDialog.DialogArgs()
                        {
                            OnCancel = () => { PartyAutoDialog.HideDialog(); },
                            OnOk = OnPartyAutoOrganize
                        }, this);

                //サポートボタン
                this.EditCommandPanel.OnSupportButtonClick = async () =>
                    await this.PartyPanel.ViewSupportUnitIconList();
                //サポート解散ボタン
                this.EditCommandPanel.OnSupportBreakupButtonClick = () =>
                {
                    // The cancel action is empty, so declining leaves the supports untouched.
                    SceneModel.View.ShowConfirmDialog("サポート解散", "サポートを解散します。よろしいですか？",
                        async () =>
                        {
                            try
                            {
                                var number = ServerProvider.Model.Party.ActivePartyNumber;
                                // サポートユニットIDをリセットする
                                await ServerProvider.Model.Unit.SaveSupportUnits(number,
                                    new System.Collections.Generic.HashSet<long>());
                                // Only the support display is reinitialized here; squads and total
                                // power are not reloaded, unlike OnEditFix.
                                this.PartyPanel.InitializeSupportUnits();
                            }
                            catch (Exception e)
                            {
                                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                            }
                        }, () => { });
                };

                async void OnGuestAutoOrganize(System.Collections.Generic.List<int> squadNumbers,
                    OrganizationAttributeType attribute, OrganizationOptionStatusType option)
                {
                    // An empty selection shows a message and returns before any confirmation or
                    // server call.
                    if (squadNumbers.Count == 0)
                    {
                        SceneModel.View.ShowMessageDialog("確認", "編成する部隊を選択してください。", () => { });
                        return;
                    }

                    SceneModel.View.ShowConfirmDialog("ゲスト部隊自動編成",
                        "ゲスト部隊を自動編成します。よろしいですか？", async () =>
                        {
                            try
                            {
                                // Keeps only page-model squads whose number is in the selection,
                                // e.g. a selection of [2, 3] over squads 1–4 yields squads 2 and
                                // 3.
                                var targetSquadsEntity = this.SceneModel
                                    .FindModel<PartyPageModel>().PartyEditModel.GetSquadsValue()
                                    .Where(s => squadNumbers.Contains(s.SquadNumber)).ToList();
                                // 自動編成実行
                                await ServerProvider.Model.GuestSquad.AutoOrganize(targetSquadsEntity, attribute,
                                    option);
                                OnEditFix();

                                // The voice uses the first number in the selection list, so for
                                // [3, 1] squad 3's leader speaks.
                                PlaySquadLeaderVoice(squadNumbers.First());
                                GuestSquadAutoDialog.HideDialog();
                            }
                            catch (Exception e)
                            {
                                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                            }
                        }, () => { });
                }

                //ゲスト自動編成
                this.EditCommandPanel.OnGuestAutoButtonClick = async () =>
                {
                    await GuestSquadAutoDialog.ShowDialog(
                        new GuestSquadAutoDialog.DialogArgs()
                        {
                            OnCancel = () => { GuestSquadAutoDialog.HideDialog(); },
                            OnOk = OnGuestAutoOrganize
                        }, this);
                };

                //ゲスト解散ボタン
                this.EditCommandPanel.OnGuestBreakupButtonClick = async () =>
                {
                    await OnGuestBreakupButtonClick();
                };

                // Mirrors the page model's tab mode into the command panel; AddTo(this) ends the
                // subscription with this layer.
                this.PageModel.PartyEditModel.PanelTabMode
                    .Subscribe(mode => { this.EditCommandPanel.ViewMode.Value = mode; })
                    .AddTo(this);
            }

            if (null == this.PartyPanel)
            {
                // The party panel is built against party 1, so first entry always starts editing
                // that party.
                ServerProvider.Model.Party.ActivePartyNumber = 1;

                var option = new LayoutOption()
                {
                    MarginLeft = -38,
                    MarginTop = 50,
                    Width = 1135,
                    Height = 520,
                    UseCenterAnchor = true
                };
                // Unlike the command panel, no scale is applied to the party panel after
                // deployment.
                this.PartyPanel = await this.partyPanelPrefab.Deploy(this.partyPanelPrefab, this, option);

                // Null entries and squads with null values are skipped, and the dialog receives
                // DeepClone results rather than the model's own squad entities.
                this.PartyPanel.OnSquadMemberIconClick =
                    async (squadEntity, slotNumber, unitEntity) =>
                    {
                        // 部隊が空いてたら除外
                        var squadEntities = this.PageModel.PartyEditModel.Squads
                            .Where(s => null != s && null != s.Value)
                            .Select(s => s.Value.DeepClone())
                            .ToList();
                        await PartyEditDialog.ShowDialog(
                            new PartyEditDialog.DialogArgs()
                            {
                                Squads = squadEntities,
                                InitialSquadNumber = squadEntity.SquadNumber,
                                InitialSlotNumber = slotNumber,
                                OnEditFix = OnEditFix,
                                IsGuest = this.PageModel.PartyEditModel.ViewMode.Value ==
                                          PartyEditModel.PartyEditMode.Guest
                            }, this);
                    };

                // ガーディアン変更ボタン押下時
                this.PartyPanel.GuardianPanelOnClick = async (_selectedGuardian, _selectedSquad, squadNumber) =>
                {
                    // A fresh guardian list dialog is deployed from the prefab cache on every
                    // guardian click.
                    var guardianIconListDialog =
                        await SingletonMonoBehaviour<PartyPagePrefabCache>
                            .Instance.DeployGuardianIconListEditDialog(this);
                    guardianIconListDialog.Show(
                        new GuardianIconListEditDialog.ShowParameterType()
                        {
                            BaseGuardian = _selectedGuardian,
                            BaseSquadEntity = _selectedSquad,
                            SquadNumber = squadNumber,
                            IsGuest = this.PageModel.PartyEditModel.ViewMode.Value == PartyEditModel.PartyEditMode.Guest,
                            OnRefresh = async icon =>
                            {
                                try
                                {
                                    var number = ServerProvider.Model.Party.ActivePartyNumber;
                                    var partyEditModel = SceneModel.FindModel<PartyPageModel>().PartyEditModel;
                                    // A null icon sends a null guardian ID to the save call;
                                    // otherwise the icon's player guardian ID is used.
                                    long? playerGuardianId = icon == null ? default(long?) : icon.Guardian.PlayerGuardianId.Value;
                                    // The view mode is read when the refresh fires, choosing the
                                    // guest squad save or the player guardian save for the active
                                    // party.
                                    if (partyEditModel.ViewMode.Value == PartyEditModel.PartyEditMode.Guest)
                                    {
                                        await ServerProvider.Model.GuestSquad.SaveSquadGuardian(squadNumber,
                                            playerGuardianId);
                                    }
                                    else
                                    {
                                        await ServerProvider.Model.Guardian.SetGuardian(number, squadNumber,
                                            playerGuardianId);
                                    }

                                    // Squads are refreshed before the dialog fades out, so the
                                    // panel already shows the new guardian when the dialog closes.
                                    partyEditModel.RefreshSquads();
                                    await guardianIconListDialog.FadeOutAsync();
                                }
                                catch (Exception e)
                                {
                                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                                }
                            }
                        }
                    );
                    // 以下常時監視する際に記載してください。
                    guardianIconListDialog.GuardianListEditDialogPanel.CurrentSquadNumber
                        .Subscribe(_currentSquadIndex =>
                        {
                            // Reassigns the lambda parameter captured by OnRefresh, so a save
                            // after the dialog switches squads targets the newly shown squad
                            // number; the subscription lives as long as this layer.
                            squadNumber = _currentSquadIndex;
                        }).AddTo(this);
                };

                // ユニットの情報が更新されて戻ってきた場合
                PageModel
                    .OnUnitParameterChanged
                    .Subscribe(unit =>
                    {
                        // Both squad members and supports are refreshed with the changed unit; the
                        // subscription is tied to PartyPanel's lifetime.
                        this.PartyPanel?.RefreshSquadUnits(unit);
                        this.PartyPanel?.RefreshSupportUnits(unit);
                    }).AddTo(this.PartyPanel);
            }
            else
            {
                // On re-entry the panels already exist, so only total power is recomputed.
                this.PartyPanel.RefreshTotalPower();
            }

            // Assigned on every entry, so the leader-change callback is set whether or not the
            // panel was just created.
            this.PartyPanel.OnLeaderChange = PlaySquadLeaderVoice;
        }

        // 表示/非表示問わずに部隊情報を更新したい場合

        private void OnEditFix()
        {
            // Order matters: squads are reloaded from the model before supports and total power
            // are recomputed from them.
            this.PageModel.PartyEditModel.RefreshSquads();
            this.PartyPanel.InitializeSupportUnits();
            this.PartyPanel.RefreshTotalPower();
        }

        /// <summary>
        /// document 処理はArgumentがなくてもいいのでAdd
        /// </summary>
        protected override Task OnLeaveViewLayer()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// 編成リセットボタンが押された
        /// </summary>
        private async Task OnPartyBreakupButtonClick()
        {
            // The dissolution dialog's callback reloads squads after it completes.
            var dissolutionDialog = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance
                .DeployDissolutionDialogPrefab(this);
            dissolutionDialog.Show(new DissolutionDialog.ShowParameter(() => { PageModel.PartyEditModel.RefreshSquads(); }));
        }

        /// <summary>
        /// ゲスト解散ボタンが押された
        /// </summary>
        private async Task OnGuestBreakupButtonClick()
        {
            var dissolutionDialog = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance
                .DeployDissolutionGuestSquadDialogPrefab(this);
            // Same flow as the party dissolution, but with the guest-squad prefab and true as the
            // second ShowParameter argument.
            dissolutionDialog.Show(
                new DissolutionDialog.ShowParameter(() => { PageModel.PartyEditModel.RefreshSquads(); }, true));
        }

        /// <summary>
        /// コピーボタン押下処理
        /// </summary>
        private async Task OnPartyCopyButtonClick()
        {
            // The copy selection dialog is deployed from the prefab cache each time the button is
            // pressed.
            var dialog = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployPartyCopySelectDialogPrefab(this);
            dialog.Show(new PartyCopySelectDialog.ShowParameter { OnConfirm = () => {  } });
        }

        /// <summary>
        /// squadNumber is 1-based: squads are indexed at squadNumber - 1.
        /// </summary>
        private void PlaySquadLeaderVoice(int squadNumber)
        {
            // Returns when the number exceeds the squad count, e.g. with 3 squads, 3 reads index 2
            // and 4 returns.
            if (this.PageModel.PartyEditModel.Squads.Count < squadNumber) return;

            SquadEntity squadEntity = this.PageModel.PartyEditModel.Squads[squadNumber - 1].Value;
            // Squads without a value or without a leader play nothing.
            if (squadEntity == null || !squadEntity.LeaderPlayerUnitId.HasValue) return;

            // The current voice is stopped first so voices don't overlap.
            SingletonMonoBehaviour<VoiceManager>.Instance.StopVoice();

            // The leader's player unit ID is resolved to its unit, whose UnitId string selects the
            // HOME_NORMAL voice to play.
            var unitEntity = ServerProvider.Model.Unit.GetUnit(squadEntity.LeaderPlayerUnitId.Value);
            VoiceSetting.CreateInstance(unitEntity.UnitId.ToString(), VoiceType.HOME_NORMAL)
                .PlayVoice();
        }
    }
}
