/*
 * Drives a profile dialog panel that shows either the local player's profile, which can be edited,
 * or another player's profile, which is read-only. SetOwnProfileInfo fills the widgets from an
 * IPlayerProfile, copies each editable value into working fields, takes sprite snapshots, and
 * wires the buttons that open the sub-dialogs. Each sub-dialog reports back through a callback
 * (ChangeDegree, ChangeTheme, ChangeStamp, ChangeFavoriteUnit or an inline lambda) that redraws
 * the view and sets isChangeProfile. OnPanelDeploy wires the edit, decide, close, copy and comment
 * buttons and the dimmer. The decide button sends the working fields to ProfileService.SaveProfile
 * and makes them the new saved state, while cancel, after a confirm dialog, rebuilds the view from
 * currentProfile and the snapshots. SetOtherProfileInfo fills the same widgets from an
 * IFriendProfile and hides the edit button.
 */
using GeServerAgent.Model.Service;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine.EventSystems;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using Newtonsoft.Json;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Model.Entity.ViewModel.Resource;


namespace Gemini
{
    /// <summary>
    /// Panel whose frame is turned off through UseDialogFrame. It keeps two sets of state side by
    /// side. The working fields (ids, title words, colour type, homeUnitInfo) are overwritten by
    /// the edit callbacks. The saved state (currentProfile, curentUnitInfo, degreeWordColor and the
    /// current*Sprite fields) is written only by the setup methods and the decide button. Cancel
    /// copies the saved state back over the working fields and the widgets.
    /// </summary>
    public class ProfilePageDialogPanel : DialogPanelBase<ProfilePageDialog, ProfilePageDialog.ShowParameterType>
    {
        /// <summary>立絵の画像</summary>
        [SerializeField]
        private Image standImage;
        /// <summary>立絵のsprite</summary>
        private Sprite currentStandSprite;
        /// <summary>現在の選択中の途中編集結果id</summary>
        private UnitEntity curentUnitInfo;

        /// <summary>お気にいりユニットの名前</summary>
        [SerializeField]
        private Text favoriteUnitName;
        /// <summary>フォントサイズ調整 ユニット名の文字数</summary>
        private const int adjustmentUnitNameCount = 12;
        /// <summary>属性アイコンのImage</summary>
        [SerializeField]
        private Image elementalIconImage;
        /// <summary>レアリティのIconのimageList</summary>
        [SerializeField]
        private List<Image> raritylIconImageList;
        /// <summary>ハートアイコン</summary>
        [SerializeField]
        private UnitHeartIcon unitHeartIcon;

        /// <summary>プレイヤーの名前</summary>
        [SerializeField]
        private Text myNameText;
        /// <summary>プレイヤーのレベル</summary>
        [SerializeField]
        private Text myLevelText;
        /// <summary>プレイヤーの友達ID</summary>
        [SerializeField]
        private Text myIdText;
        /// <summary>IDコピーボタン</summary>
        [SerializeField]
        private Button idCopyButton;
        /// <summary>編集ボタン</summary>
        [SerializeField]
        private Button editButton;
        /// <summary>プロフィールのテーマ名</summary>
        [SerializeField]
        private Text themaText;
        /// <summary>プロフィール背景</summary>
        [SerializeField]
        private Image backGroundImage;
        /// <summary>バックグラウンド画像のsprite</summary>
        private Sprite currentBackGroundSprite;
        /// <summary>テーマのid 比較用</summary>
        private long themeId;
        /// <summary>肩書の文字表示</summary>
        [SerializeField]
        private Text degreeText;
        /// <summary>肩書の文字背景</summary>
        [SerializeField]
        private Image degreePlateImage;
        /// <summary>肩書プレートのsprite</summary>
        private Sprite currentDegreePlateSprite;
        /// <summary>肩書のプレートのid 比較用</summary>
        private long degreePlateId;
        /// <summary>肩書の1文字め</summary>
        private string degreeFirstWord;
        /// <summary>肩書の2文字め</summary>
        private string degreeSecondWord;
        /// <summary>肩書の3文字め</summary>
        private string degreeThirdWord;
        /// <summary>肩書の1文字目のid</summary>
        private long degreeFirstWordId;
        /// <summary>肩書の2文字目のid</summary>
        private long degreeSecondWordId;
        /// <summary>肩書の3文字目のid</summary>
        private long degreeThirdWordId;
        /// <summary>肩書の文字色id</summary>
        private ProfileDegreeWordColorType degreeColorType;
        /// <summary>肩書の文字色</summary>
        private Color degreeWordColor;
        /// <summary>一言コメント</summary>
        [SerializeField]
        private Text selfIntroductionText;
        
        /// <summary>スタンプ</summary>
        [SerializeField]
        private Image stampImage;
        /// <summary>スタンプのsprite</summary>
        private Sprite currentStampSprite;
        /// <summary>スタンプのid  比較用</summary>
        private long stampId;
        /// <summary>ゲストスクワッド</summary>
        [SerializeField]
        private SquadIcon guestSquadIcon;
        /// <summary>ゲストスクワッド切り替え用のナンバー</summary>
        private int guestSquadNumber;

        /// <summary>キャンセルボタン</summary>
        [SerializeField]
        private Button cancelButton;
        /// <summary>決定ボタン</summary>
        [SerializeField]
        private Button changeDecisionButton;
        /// <summary>キャラ変更ボタン</summary>
        [SerializeField]
        private Button charaChangeButton;
        /// <summary>テーマ変更ボタン</summary>
        [SerializeField]
        private Button profileThemaChangeButton;
        /// <summary>肩書変更ボタン</summary>
        [SerializeField]
        private Button degreeChangeButton;
        /// <summary>ゲストスクワッド切り替えボタン</summary>
        [SerializeField]
        private Button guestSquadChangeButton;
        /// <summary>スタンプ変更ボタン</summary>
        [SerializeField]
        private Button stampChangeButton;
        /// <summary>一言説明の変更ボタンフレームカラー変更用</summary>
        [SerializeField]
        private Image selfIntroductionChangeImage;
        /// <summary>一言説明の変更ボタン</summary>
        [SerializeField]
        private Button selfIntroductionChangeButton;

        /// <summary>閉じる</summary>
        [SerializeField]
        private Button closeButton;

        /// <summary>テーマ設定ダイアログプレハブ</summary> 
        [SerializeField]
        ThemaSettingDialog themaSettingDialogPrefab;
        /// <summary>
        /// Theme dialog instance, deployed on the first click of the theme button. While it is
        /// non-null, that button's handler does nothing.
        /// </summary>
        private ThemaSettingDialog _themaSettingDialog;
        /// <summary>スタンプ設定ダイアログプレハブ</summary>
        [SerializeField]
        StampSettingDialog stampSettingDialogPrefab;
        /// <summary>
        /// Stamp dialog instance. It is deployed and shown only while this field is null, with the
        /// working stampId as the preselected stamp.
        /// </summary>
        private StampSettingDialog _stampSettingDialog;
        /// <summary>肩書設定ダイアログプレハブ</summary>
        [SerializeField]
        DegreeSettingDialog degreeSettingDialogPrefab;
        /// <summary>
        /// Title dialog instance. It receives the working title words and ids when isChangeProfile
        /// is set, and those of currentProfile otherwise. It reports back through ChangeDegree.
        /// </summary>
        private DegreeSettingDialog _degreeSettingDialog;
        /// <summary>自己紹介設定ダイアログ</summary>
        [SerializeField]
        SelfIntroductionSettingDialog selfIntroductionSettingDialogPrefab;
        /// <summary>
        /// Comment dialog instance, deployed from OnPanelDeploy. Its callback writes the new text
        /// straight into selfIntroductionText, which the decide button then sends to SaveProfile.
        /// </summary>
        private SelfIntroductionSettingDialog _selfIntroductionSettingDialog;
        /// <summary>ゲストスクワッド設定ダイアログプロハブ</summary>
        [SerializeField]
        GuestSettingDialog guestSettingDialogPrefab;
        /// <summary>
        /// Guest squad dialog instance. Its callback sets guestSquadNumber and redraws the squad
        /// icon.
        /// </summary>
        private GuestSettingDialog _guestSettingDialog;
        /// <summary>お気にいりユニット変更ダイアログ</summary>
        [SerializeField]
        ProfileFavoriteChangeDialog favoUniteDialogPrefab;
        /// <summary>
        /// Favourite unit dialog instance. ChangeFavoriteUnit hides it once the new unit has been
        /// drawn.
        /// </summary>
        private ProfileFavoriteChangeDialog _favoUniteDialog;

        /// <summary>アトラス切り替え用</summary>
        [SerializeField]
        private SpriteAtlasSetting stampAtlasSetting;

        /// <summary>表示項目がかえられてるか判定する(準備中)</summary>
        private bool isChangeProfile = false;
        /// <summary>プロフィールが変更されたか</summary>
        private bool isChngedProfile = false;
        /// <summary>
        /// Holds the click subscription of the guest squad icon's information button.
        /// SetGuestSquadInfo and SetOtherGuestSquadInfo dispose it and create a new one on every
        /// call, so only the squad drawn last responds to the button.
        /// </summary>
        private CompositeDisposable compositeDisposable;
        /// <summary>
        /// Dimmer behind the dialog, deployed once in OnPanelDeploy. Tapping it closes the parent
        /// dialog, asking first when there are unsaved edits.
        /// </summary>
        private DialogDimmerButton dimmer;
        /// <summary>
        /// Returns false, so the panel is shown without the standard dialog frame.
        /// </summary>
        override public bool UseDialogFrame
        {
            get { return false; }
        }
        /// <summary>
        /// Saved profile. SetOwnProfileInfo sets it, and the decide button replaces it with a new
        /// PlayerProfileViewEntity after a save. Cancel restores from it, and the title dialog
        /// reads it when no edit is pending.
        /// </summary>
        IPlayerProfile currentProfile;
        /// <summary>
        /// Favourite unit currently displayed, including an unsaved choice. It is created on first
        /// use, replaced by ChangeFavoriteUnit with the dialog's entity, and read by the voice
        /// playback and by SaveProfile.
        /// </summary>
        private HomeUnitEntity homeUnitInfo;

        /// <summary>
        /// Wires the handlers that need no profile data. Handlers that close over the loaded
        /// profile and guest squad list are added in SetOwnProfileInfo instead.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The dimmer is deployed only on the first deploy of this panel, so its click handler
            // is assigned once.
            if (null == dimmer)
            {
                dimmer = await DialogPrefabCache.Instance.DeployDialogDimmerButton(this);
                // Outside tap. With isChangeProfile set, a confirm dialog decides: yes hides the
                // parent dialog without restoring any field, and no leaves everything as it is.
                // Without pending edits, the parent dialog hides at once.
                dimmer.OnClick = () =>
                {
                    // ダイアログ外タップ時の処理
                    if (isChangeProfile)
                    {
                        // 変更を元に戻す処理
                        this.SceneModel.View.ShowConfirmDialog(
                            "確認",
                            "変更された内容があります。\n" +
                            "変更を破棄しますか？",
                            () =>
                            {
                                _parentDialog.Hide();
                                return;
                            },
                            () =>
                            {
                                return;
                            });
                    }
                    else
                    {
                        _parentDialog.Hide();
                        return;
                    }
                };
            }
            // Edit only switches the visible buttons into edit mode. The working fields already
            // hold the values on screen, so nothing is copied.
            editButton.OnClick(_ =>
            {
                ChangeProfileButtonActive(true);
            });
            // Only left clicks on the stand image count. Each one plays a random voice of the
            // favourite shown. homeUnitInfo is read at click time, so an unsaved favourite is
            // heard too. The subscription is added to Disposables.
            standImage.OnPointerClickAsObservable()
                      .Where(d => d.button == PointerEventData.InputButton.Left)
                      .Subscribe(d => {
                          PlayProfileVoice(homeUnitInfo.UnitId);
                      })
                      .AddTo(Disposables);

            // 決定ボタン
            changeDecisionButton.OnClick(async _ =>
            {
                // Without pending edits, decide only leaves edit mode, and no save request is
                // sent.
                if (isChangeProfile)
                {
                    // GetHomeUnit is given the displayed favourite. The UnitId of its result is
                    // sent as the last SaveProfile argument.
                    var homeModel = this.SceneModel.FindModel<HomeModel>();
                    HomeUnitEntity currentFavoriteUnit = homeModel.GetHomeUnit(homeUnitInfo);
                    // 保存を行う
                    if (0 != degreeSecondWordId)
                    {
                        // A second title word id of 0 stands for no second word, because
                        // ChangeDegree turns a null id into 0. In that case the other branch
                        // passes null instead. Example: ids 5, null, 9 from the title dialog are
                        // stored as 5, 0, 9 and saved as 5, null, 9.
                        await ProfileService.Instance.SaveProfile(
                            themeId,
                            degreePlateId,
                            degreeFirstWordId,
                            degreeSecondWordId,
                            degreeThirdWordId,
                            degreeColorType,
                            stampId,
                            selfIntroductionText.text,
                            guestSquadNumber,
                            homeUnitInfo.UnitId,
                            homeUnitInfo.VariationNo,
                            currentFavoriteUnit.UnitId
                            );
                    }
                    else
                    {
                        await ProfileService.Instance.SaveProfile(
                            themeId,
                            degreePlateId,
                            degreeFirstWordId,
                            null,
                            degreeThirdWordId,
                            degreeColorType,
                            stampId,
                            selfIntroductionText.text,
                            guestSquadNumber,
                            homeUnitInfo.UnitId,
                            homeUnitInfo.VariationNo,
                            currentFavoriteUnit.UnitId
                            );
                    }

                    // プロフィール情報を書き換え
                    var newPlayerProfile = new PlayerProfileViewEntity(
                        themeId,
                        themaText.text,
                        degreeFirstWordId,
                        degreeFirstWord,
                        degreeSecondWordId,
                        degreeSecondWord,
                        degreeThirdWordId,
                        degreeThirdWord,
                        degreeColorType,
                        degreePlateId,
                        stampId,
                        selfIntroductionText.text);
                    // The new view entity becomes the saved profile. A later cancel therefore
                    // restores these values rather than the ones loaded at setup.
                    currentProfile = newPlayerProfile;
                    // The colour, background, stamp and plate snapshots are refreshed together with
                    // currentProfile, because Cancel restores them from these fields, not from the
                    // profile.
                    this.degreeWordColor = GetDegreeWordColor(this.degreeColorType);
                    this.currentBackGroundSprite = backGroundImage.sprite;
                    this.currentStampSprite = stampImage.sprite;
                    this.currentDegreePlateSprite = degreePlateImage.sprite;

                    // 好きなユニットが変更されていた場合はその表情設定もかえる処理
                    if ((long)curentUnitInfo.UnitId != homeUnitInfo.UnitId)
                    {
                        // This comparison reads curentUnitInfo before it is replaced below, so the
                        // order must stay. The emote player is reinitialised only when the
                        // displayed favourite differs from the previously saved one.
                        homeModel.InitializeEmotePlayer(this.homeUnitInfo);
                    }
                    // The saved favourite is rebuilt from the displayed unit's id and variation.
                    // Cancel later redraws the name, icons and stand image from it, and the
                    // favourite dialog receives it as its starting unit.
                    curentUnitInfo = UnitService.Instance.CreateEmptyUnitEntity(homeUnitInfo.UnitId, homeUnitInfo.VariationNo, 1);
                    currentStandSprite = standImage.sprite;
                    // Clearing the flag here makes a following cancel or dimmer tap skip the
                    // discard prompt.
                    isChangeProfile = false;
                }
                // Runs in both branches, so decide always ends edit mode.
                ChangeProfileButtonActive(false);
            });

            // 閉じるボタン
            closeButton.OnClick(_ =>
            {
                // Close fades the parent dialog out without checking isChangeProfile.
                _parentDialog.FadeOut();
            });
            //IDコピーボタン
            idCopyButton.OnClick(_ =>
            {
                // Copies the friend id text currently displayed, using the Android clipboard.
                OnAndroidClipBoardCopy(myIdText.text, this.SceneModel.View); 
            });
            // 一言自己紹介　変更ボタン
            selfIntroductionChangeButton.OnClick(async _ =>
            {
                // The comment dialog is deployed and shown only while its field is null. It
                // receives the current text, and its callback writes the edited text back and
                // marks the profile as changed.
                if (null == _selfIntroductionSettingDialog)
                {
                    _selfIntroductionSettingDialog = await
                              DialogComponentBase<SelfIntroductionSettingDialog.ShowParameterType>.DeployAsDialog(selfIntroductionSettingDialogPrefab, Deployer);

                    _selfIntroductionSettingDialog.Show(
                        new SelfIntroductionSettingDialog.ShowParameterType(
                            newText =>
                            {
                                selfIntroductionText.text = newText;
                                isChangeProfile = true;
                            },
                        selfIntroductionText.text));
                }
            });
        }

        /// <summary>
        /// パネル表示解除時の処理
        /// </summary>
        protected override void OnPanelUndeploy()
        {
            // Stops any voice started by a stand-image tap when the panel is undeployed.
            VoiceManager.Instance.StopVoice();
        }
        /// <summary>
        /// 自分のプロフィールデータを送る
        /// </summary>
        /// <param name="unitSprite"></param>
        /// <param name="backgroundSprite"></param>
        /// <param name="playerProfileentity"></param>
        /// <param name="unitEntity"></param>
        public void SetOwnProfileInfo(
            Sprite unitSprite,
            Sprite backgroundSprite,
            IPlayerProfile playerProfileentity,
            UnitEntity unitEntity)
        {
            // Loads the local player's profile into both the saved state (currentProfile,
            // curentUnitInfo) and the working fields below, then wires the edit-mode buttons. The
            // unit and background sprites arrive already loaded. The stamp and plate sprites are
            // looked up in atlases by resource path.
            currentProfile = playerProfileentity;
            this.curentUnitInfo = unitEntity;
            // homeUnitInfo is created on first use and reused afterwards, so only its id and
            // variation are overwritten here.
            if (this.homeUnitInfo == null)
            {
                this.homeUnitInfo = new HomeUnitEntity();
            }
            this.homeUnitInfo.UnitId = (long)unitEntity.UnitId;
            this.homeUnitInfo.VariationNo = unitEntity.VariationNumber;

            var playerService = PlayerService.Instance;

            // Friend id, level and name come from the service singletons, not from the profile
            // entity.
            myIdText.text = FriendService.Instance.GetSocialStatus().FriendId.ToString();
            myLevelText.text = playerService.GetLevel().ToString();
            myNameText.text = playerService.GetName();
            selfIntroductionText.text = playerProfileentity.SelfIntroduction;
            themaText.text = playerProfileentity.Theme.Name;

            // The title text is the three words joined with no separator; for example "A", "B" and
            // "C" give "ABC".
            degreeText.text =
                playerProfileentity.FirstDegreeWord.Word +
                playerProfileentity.SecondDegreeWord.Word +
                playerProfileentity.ThirdDegreeWord.Word;
            // The colour type is kept as a working field for SaveProfile and the title dialog. The
            // derived Color is stored separately in degreeWordColor so cancel can restore it.
            degreeColorType = playerProfileentity.DegreeWordColorType;
            degreeText.color = GetDegreeWordColor(this.degreeColorType);
            // 前Dialogに保持するための変数に入れておく
            this.degreeWordColor = GetDegreeWordColor(this.degreeColorType);

            // Names longer than adjustmentUnitNameCount get wrap and best-fit sizing through
            // AdujstmentTextSize.
            favoriteUnitName.text = unitEntity.UnitName;
            // ユニット名の文字数が一定数を超えた時にフォントサイズを調整する
            AdujstmentTextSize(favoriteUnitName);

            // currentStandSprite is assigned even when the sprite is null. The stand image is
            // redrawn and activated only for a non-null sprite.
            var characterSprite = unitSprite;
            currentStandSprite = unitSprite;
            if (null != characterSprite)
            {
                var unitResourceViewSetting = Model.Resource.GetUnitResourceViewSetting((long)unitEntity.UnitId, unitEntity.VariationNumber);
                ImageUtility.SetStandImage(
                      this.standImage, unitSprite,
                      unitResourceViewSetting, false,
                      true);
                int expScale = Model.Resource.GetUnitResourceViewSetting((long)unitEntity.UnitId, unitEntity.VariationNumber).ProfileStandImageScale;
                // ProfileStandImageScale is read as a percentage. A value of 80 gives a uniform
                // local scale of 0.8 on all three axes, and 100 gives 1.
                standImage.transform.localScale = new Vector3(1.0f * (0.01f * expScale), 1.0f * (0.01f * expScale), 1.0f * (0.01f * expScale));
                standImage.gameObject.SetActive(true);
            }

            // The background snapshot is what cancel puts back after a theme change, since
            // ChangeTheme assigns the newly loaded sprite straight to the image.
            backGroundImage.sprite = backgroundSprite;
            // 切り替えていない時に使うため　切り替えた場合には送られてくるspriteに直接切り替えている
            currentBackGroundSprite = backgroundSprite;

            // レアリティと属性のアイコン設定
            var unitIconSprites = UnitIconResourceCache.Instance.UnitRarityIconSet;
            // The attribute and rarity icons follow the favourite unit's BattleAttribute and
            // Rarity.
            elementalIconImage.sprite = unitIconSprites.GetElemental(unitEntity.BattleAttribute);
            ChangeUnitRarityIconActive(unitEntity.Rarity);

            // Only the unit is handed to the heart icon here; SetValue is called just for another
            // player's profile.
            unitHeartIcon.SetUnit((long)unitEntity.UnitId);

            // スタンプ
            var stampSprite = stampAtlasSetting.GetCachedSpriteAtlas().GetSprite(playerProfileentity.Stamp.ResourcePath);
            // The stamp sprite is taken from the atlas behind stampAtlasSetting by the stamp's
            // resource path. It is also kept as the cancel snapshot.
            stampImage.sprite = stampSprite;
            currentStampSprite = stampSprite;

            // 肩書きの背景プレート
            var degreePlateSprite = SpriteAtlasCache.Instance.ProfileDegreePlateAtlas.GetSprite(playerProfileentity.DegreePlate.ResourcePath);
            // The title plate sprite comes from the shared profile plate atlas and is likewise
            // snapshotted for cancel.
            degreePlateImage.sprite = degreePlateSprite;
            currentDegreePlateSprite = degreePlateSprite;

            // The working copies of the title words and ids start out equal to the saved profile.
            // ChangeDegree overwrites them, and the decide button sends them.
            this.degreeFirstWord = playerProfileentity.FirstDegreeWord.Word;
            this.degreeSecondWord = playerProfileentity.SecondDegreeWord.Word;
            this.degreeThirdWord = playerProfileentity.ThirdDegreeWord.Word;

            this.degreeFirstWordId = playerProfileentity.FirstDegreeWord.ItemId;
            this.degreeSecondWordId = playerProfileentity.SecondDegreeWord.ItemId;
            this.degreeThirdWordId = playerProfileentity.ThirdDegreeWord.ItemId;

            // The plate, theme and stamp item ids are the values SaveProfile sends and that the
            // sub-dialogs preselect.
            this.degreePlateId = playerProfileentity.DegreePlate.ItemId;
            this.themeId = playerProfileentity.Theme.ItemId;
            this.stampId = playerProfileentity.Stamp.ItemId;

            // ゲストスクワッド
            GuestSquadService guestService = GuestSquadService.Instance;

            // The squad displayed is the one whose PlayerSquadId matches the selected guest squad
            // id.
            List<SquadEntity> guestSquadInfo = guestService.GetGuestSquads();
            SquadEntity displayGuestSquadInfo = guestSquadInfo.FirstOrDefault(squad => squad.PlayerSquadId.Value == guestService.GetSelectedGuestSquadId());
            // Expects one of the guest squads to match the selected id, because SquadNumber is
            // read from the result directly. That number seeds guestSquadNumber.
            this.guestSquadNumber = displayGuestSquadInfo.SquadNumber;

            // The guest squad and cancel handlers below capture guestSquadInfo and
            // displayGuestSquadInfo, so they keep using the values from this call.
            SetGuestSquadInfo(displayGuestSquadInfo);

            // 各種ボタン
            // 肩書き
            degreeChangeButton.OnClick(async _ =>
            {
                // The title dialog opens with the working values when there are unsaved edits, and
                // with the saved ones otherwise. The plate sprite and colour type always come from
                // what is shown. Example: after picking a new plate but before saving, plateId is
                // the new degreePlateId.
                if (null == _degreeSettingDialog)
                {
                    _degreeSettingDialog = await
                        DialogComponentBase<DegreeSettingDialog.ShowParameterType>.DeployAsDialog(degreeSettingDialogPrefab, Deployer);

                    _degreeSettingDialog.Show(new DegreeSettingDialog.ShowParameterType()
                    {
                        firstWord = isChangeProfile ? degreeFirstWord : currentProfile.FirstDegreeWord.Word,
                        secondWord = isChangeProfile ? degreeSecondWord : currentProfile.SecondDegreeWord.Word,
                        thirdWord = isChangeProfile ? degreeThirdWord : currentProfile.ThirdDegreeWord.Word,
                        firstWordId = isChangeProfile ? degreeFirstWordId : currentProfile.FirstDegreeWord.ItemId,
                        secondWordId = isChangeProfile ? degreeSecondWordId : currentProfile.SecondDegreeWord.ItemId,
                        thirdWordId = isChangeProfile ? degreeThirdWordId : currentProfile.ThirdDegreeWord.ItemId,
                        plateId = isChangeProfile ? degreePlateId : currentProfile.DegreePlate.ItemId,
                        currentPlateSprite = degreePlateImage.sprite,
                        textColor = degreeColorType,
                        changeDegree = ChangeDegree
                    });
                }
            });
            // テーマ
            profileThemaChangeButton.OnClick(async _ =>
            {
                // The theme dialog receives the working themeId and reports the new choice to
                // ChangeTheme.
                if (null == _themaSettingDialog)
                {
                    _themaSettingDialog = await
                               DialogComponentBase<ThemaSettingDialog.ShowParameterType>.DeployAsDialog(themaSettingDialogPrefab, Deployer);

                    _themaSettingDialog.Show(new ThemaSettingDialog.ShowParameterType()
                    {
                        settingThemeId = themeId,
                        changeTheme = ChangeTheme
                    });
                }
            });
            // スタンプ
            stampChangeButton.OnClick(async _ =>
            {
                // The stamp dialog receives the working stampId and reports the new choice to
                // ChangeStamp.
                if (null == _stampSettingDialog)
                {
                    _stampSettingDialog = await
                               DialogComponentBase<StampSettingDialog.ShowParameterType>.DeployAsDialog(stampSettingDialogPrefab, Deployer);

                    _stampSettingDialog.Show(new StampSettingDialog.ShowParameterType
                    {
                        settingStampId = stampId,
                        changeStamp = ChangeStamp,
                    });
                }
            });
            // ゲストスクワッド
            guestSquadChangeButton.OnClick(async _ =>
            {
                // The callback looks up the chosen number in guestSquadInfo, the list read when
                // SetOwnProfileInfo ran, and redraws the icon from it. Example: choosing 2 draws
                // the first squad whose SquadNumber is 2.
                if (null == _guestSettingDialog)
                {
                    _guestSettingDialog = await
                        DialogComponentBase<GuestSettingDialog.ShowParameterType>.DeployAsDialog(guestSettingDialogPrefab, Deployer);

                    _guestSettingDialog.Show(new GuestSettingDialog.ShowParameterType(
                        squadNumber =>
                        {
                            this.guestSquadNumber = squadNumber;
                            SetGuestSquadInfo(guestSquadInfo.FirstOrDefault(squad => squad.SquadNumber == guestSquadNumber));
                            isChangeProfile = true;
                        },
                        guestSquadNumber
                        ));
                }
            });
            // お気に入りユニット
            charaChangeButton.OnClick(async _ =>
            {
                // Opens the favourite dialog the first time. The chosen unit is passed to
                // ChangeFavoriteUnit.
                if (null == _favoUniteDialog)
                {
                    _favoUniteDialog = await
                        DialogComponentBase<ProfileFavoriteChangeDialog.ShowParameterType>.DeployAsDialog(favoUniteDialogPrefab, Deployer);

                    // The favourite dialog is given the last saved unit, not the
                    // unsaved choice.
                    _favoUniteDialog.Show(new ProfileFavoriteChangeDialog.ShowParameterType()
                    {
                        favoriteUnitInfo = curentUnitInfo,
                        changeFavoriteUnit = ChangeFavoriteUnit
                    });
                }
            });
            // キャンセルボタン
            cancelButton.OnClick(_ =>
            {
                // With pending edits, cancel asks first. Declining keeps both the edits and edit
                // mode.
                if (isChangeProfile)
                {
                    // 変更を元に戻す処理
                    this.SceneModel.View.ShowConfirmDialog(
                        "確認",
                        "変更された内容があります。\n" +
                        "変更を破棄しますか？",
                        () =>
                        {
                            // Restores every working field and widget from the saved state. Texts
                            // and ids come from currentProfile, while colour and sprites come from
                            // the fields refreshed at setup and on save.
                            selfIntroductionText.text = this.currentProfile.SelfIntroduction;
                            themaText.text = this.currentProfile.Theme.Name;
                            degreeText.text =
                            this.currentProfile.FirstDegreeWord.Word +
                            this.currentProfile.SecondDegreeWord.Word +
                            this.currentProfile.ThirdDegreeWord.Word;
                            degreeText.color = this.degreeWordColor;
                            degreeColorType = this.currentProfile.DegreeWordColorType;
                            degreeFirstWord = this.currentProfile.FirstDegreeWord.Word;
                            degreeSecondWord = this.currentProfile.SecondDegreeWord.Word;
                            degreeThirdWord = this.currentProfile.ThirdDegreeWord.Word;
                            degreeFirstWordId = this.currentProfile.FirstDegreeWord.ItemId;
                            degreeSecondWordId = this.currentProfile.SecondDegreeWord.ItemId;
                            degreeThirdWordId = this.currentProfile.ThirdDegreeWord.ItemId;
                            degreePlateId = this.currentProfile.DegreePlate.ItemId;
                            degreePlateImage.sprite = currentDegreePlateSprite;

                            themeId = this.currentProfile.Theme.ItemId;
                            backGroundImage.sprite = currentBackGroundSprite;

                            stampId = this.currentProfile.Stamp.ItemId;
                            stampImage.sprite = currentStampSprite;

                            // The stand image, name and icons are redrawn from curentUnitInfo, the
                            // saved favourite, using the same percentage scale as at setup.
                            var unitResourceViewSetting = Model.Resource.GetUnitResourceViewSetting((long)curentUnitInfo.UnitId, curentUnitInfo.VariationNumber);
                            // The stand image is rebuilt from currentStandSprite, the sprite of
                            // the last saved favourite.
                            ImageUtility.SetStandImage(
                                standImage, currentStandSprite,
                                unitResourceViewSetting, false,
                                true);
                            int expScale = Model.Resource.GetUnitResourceViewSetting((long)curentUnitInfo.UnitId, curentUnitInfo.VariationNumber).ProfileStandImageScale;
                            standImage.transform.localScale = new Vector3(1.0f * (0.01f * expScale), 1.0f * (0.01f * expScale), 1.0f * (0.01f * expScale));

                            favoriteUnitName.text = curentUnitInfo.UnitName;
                            AdujstmentTextSize(favoriteUnitName);
                            var unitIconSprites = UnitIconResourceCache.Instance.UnitRarityIconSet;
                            elementalIconImage.sprite = unitIconSprites.GetElemental(curentUnitInfo.BattleAttribute);
                            ChangeUnitRarityIconActive(curentUnitInfo.Rarity);
                            unitHeartIcon.SetUnit((long)curentUnitInfo.UnitId);

                            // homeUnitInfo gets back the saved id and variation, so a later save
                            // or stand-image tap uses the saved favourite.
                            this.homeUnitInfo.UnitId = (long)curentUnitInfo.UnitId;
                            this.homeUnitInfo.VariationNo = curentUnitInfo.VariationNumber;

                            // Restores the guest squad shown at setup, together with
                            // guestSquadNumber.
                            this.guestSquadNumber = displayGuestSquadInfo.SquadNumber;
                            SetGuestSquadInfo(displayGuestSquadInfo);

                            // The flag and the buttons are reset only after a confirmed discard.
                            isChangeProfile = false;

                            ChangeProfileButtonActive(false);
                        },
                        () =>
                        {
                            return;
                        });
                }
                else
                {
                    // Without pending edits, cancel only leaves edit mode.
                    isChangeProfile = false;

                    ChangeProfileButtonActive(false);
                }
            });
        }
        /// <summary>
        /// Shows another player's profile as read-only. The edit button is hidden, the close button
        /// is shown, and the widgets are filled from the IFriendProfile and friendId. Unlike
        /// SetOwnProfileInfo, it stores no title, theme, stamp or sprite snapshot fields and adds
        /// no button handlers.
        /// </summary>
        public void SetOtherProfileInfo(Sprite unitSprite,  Sprite backgroundSprite, 
            IFriendProfile entity ,long friendId)
        {

            
            // みているプレイヤーの個別設定を削除する
            {
                this.editButton.gameObject.SetActive(false);
                this.closeButton.gameObject.SetActive(true);
            }

            {// プレイヤーのステータス情報
                //ゲストの名前の設定がされていないため　PlayerProfileEntityから取得して設定する
                entity.Squad.GuestName = entity.PlayerName;

                // プロフィールの背景
                {
                    // The background, stamp and plate are set on the images only; nothing is kept
                    // for cancel.
                    backGroundImage.sprite = backgroundSprite;
                }
                // スタンプ
                {
                    stampImage.sprite = stampAtlasSetting.GetCachedSpriteAtlas().GetSprite(entity.PlayerProfile.Stamp.ResourcePath);
                }
                // 肩書きの背景プレート
                {
                    degreePlateImage.sprite = SpriteAtlasCache.Instance.ProfileDegreePlateAtlas.GetSprite(entity.PlayerProfile.DegreePlate.ResourcePath);
                }
            }

            // ゲストスクワッド
            {
                // Draws the friend's GuestSquadEntity, whose GuestName was set from PlayerName
                // just above.
                this.SetOtherGuestSquadInfo(entity.Squad, friendId);
            }


            //お気に入りユニットの取得と設定
            UnitEntity favoriteUnitEntity = UnitService.Instance.CreateEmptyUnitEntity(entity.FavoriteUnitId, 1, 1);
            // The favourite unit is built from FavoriteUnitId with variation 1. It becomes both
            // homeUnitInfo and curentUnitInfo, so a stand-image tap plays that unit's voice.
            if (this.homeUnitInfo == null)
            {
                this.homeUnitInfo = new HomeUnitEntity();
            }
            this.homeUnitInfo.UnitId = (long)favoriteUnitEntity.UnitId;
            this.homeUnitInfo.VariationNo = favoriteUnitEntity.VariationNumber;
            curentUnitInfo = favoriteUnitEntity;

            {  // ユニット立ち絵

                var characterSprite = unitSprite;

                if (null != characterSprite)
                {
                    var unitResourceViewSetting = Model.Resource.GetUnitResourceViewSetting((long)favoriteUnitEntity.UnitId, favoriteUnitEntity.VariationNumber);
                    ImageUtility.SetStandImage(
                          this.standImage, unitSprite,
                          unitResourceViewSetting, false,
                          true);
                    int expScale = Model.Resource.GetUnitResourceViewSetting((long)favoriteUnitEntity.UnitId, favoriteUnitEntity.VariationNumber).ProfileStandImageScale;
                    standImage.transform.localScale = new Vector3(1.0f * (0.01f * expScale), 1.0f * (0.01f * expScale), 1.0f * (0.01f * expScale));
                    standImage.gameObject.SetActive(true);
                }
                // ユニット名
                favoriteUnitName.text = favoriteUnitEntity.UnitName;
                //フォントサイズを調整
                AdujstmentTextSize(favoriteUnitName);

                // レアリティと属性のアイコン設定
                var unitIconSprites = UnitIconResourceCache.Instance.UnitRarityIconSet;
                elementalIconImage.sprite = unitIconSprites.GetElemental(favoriteUnitEntity.BattleAttribute);
                ChangeUnitRarityIconActive(favoriteUnitEntity.Rarity);

                // 好感度
                unitHeartIcon.SetUnit((long)favoriteUnitEntity.UnitId);
                // The heart shows the friend's friendship with this unit measured against the
                // unit's MaxFriendship.
                unitHeartIcon.SetValue(entity.FavoriteUnitFrindship, favoriteUnitEntity.MaxFriendship);
            }

            //右側欄
            {
                // The id shown, and copied by the copy button, is the friendId argument, not a
                // field of the profile entity.
                myIdText.text = friendId.ToString();

                //プレイヤーの状態を取得し、表示する部分
                {
                    myLevelText.text = entity.PlayerLevel.ToString();
                    myNameText.text = entity.PlayerName;         
                }
                // 一言コメント
                selfIntroductionText.text = entity.PlayerProfile.SelfIntroduction;
                // テーマ名
                themaText.text = entity.PlayerProfile.Theme.Name;
                // 肩書きの設定

                degreeText.text =
                    entity.PlayerProfile.FirstDegreeWord.Word +
                    entity.PlayerProfile.SecondDegreeWord.Word +
                    entity.PlayerProfile.ThirdDegreeWord.Word;
            }
        }
        /// <summary>
        /// 編集ボタンのアクティブを設定
        /// </summary>
        /// <param name="isActive"></param>
        private void ChangeProfileButtonActive(bool isActive)
        {
            // 編集ボタン
            editButton.gameObject.SetActive(!isActive);
            // キャンセルボタン
            cancelButton.gameObject.SetActive(isActive);
            // 決定ボタン
            changeDecisionButton.gameObject.SetActive(isActive);
            // キャラ変更ボタン
            charaChangeButton.gameObject.SetActive(isActive);
            // キャンセルボタン
            cancelButton.gameObject.SetActive(isActive);
            // 決定ボタン
            changeDecisionButton.gameObject.SetActive(isActive);
            // キャラ変更ボタン
            charaChangeButton.gameObject.SetActive(isActive);
            // テーマ変更ボタン
            profileThemaChangeButton.gameObject.SetActive(isActive);
            // 肩書変更ボタン
            degreeChangeButton.gameObject.SetActive(isActive);
            // ゲストスクワッド切り替えボタン
            guestSquadChangeButton.gameObject.SetActive(isActive);
            // スタンプ変更ボタン
            stampChangeButton.gameObject.SetActive(isActive);
            // 一言説明の変更ボタンフレームカラー変更
            selfIntroductionChangeImage.gameObject.SetActive(isActive);
            // 一言説明の変更ボタン (選択可否)
            selfIntroductionChangeButton.interactable = isActive;
        }
        /// <summary>
        /// レアリティのIconを切り替える
        /// </summary>
        /// <param name="rarity"></param>
        private void ChangeUnitRarityIconActive(Rarity rarity)
        {
            // SSrが30 ならば　0　という判定で使う
            int index = (((int)rarity) - 10) / 10 - 1;

            // The rarity value maps to a list index with index = (rarity - 10) / 10 - 1, using
            // integer division. 20 gives 0, 25 also gives 0, 30 gives 1 and 40 gives 2. Only the
            // image at that index is turned on. A negative index, from any value below 20, or an
            // index past the list end turns every image off.
            for (int i = 0; i < raritylIconImageList.Count; i++)
            {
                if (index == i)
                {
                    raritylIconImageList[i].gameObject.SetActive(true);
                }
                else
                {
                    raritylIconImageList[i].gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// ゲストスクワッドのアイコンに情報を設定する
        /// </summary>
        /// <param name="squadEntity"></param>
        private void SetGuestSquadInfo(SquadEntity squadEntity)
        {
            // Binds the shared squad icon before filling it. SetOtherGuestSquadInfo reuses the
            // same icon.
            guestSquadIcon.Bind();
            
            // 置いてる編成画面に行くやつ非表示
            guestSquadIcon.PartyEditStateButton.gameObject.SetActive(false);
            // 詳細ボタン表示
            compositeDisposable?.Dispose();
            // The previous subscription is disposed before a new CompositeDisposable is created.
            // The information button then opens details only for this squad, by its party and
            // squad number.
            compositeDisposable = new CompositeDisposable();
            guestSquadIcon.InformationButton.OnClickDisposables(async _ =>
            {
                //詳細ボタン　クリック
                await SquadDetailDialog.ShowDialog(new SquadDetailDialog.DialogArgs(
                    squadEntity.PartyNumber, squadEntity.SquadNumber, null), this);
            }, compositeDisposable);

            guestSquadIcon.Name = squadEntity.GetName();
            guestSquadIcon.TotalPower = squadEntity.GetTotalPower().ToString();

            // 活躍度
            guestSquadIcon.Activity = squadEntity.GetActivityAdjust().ToString();

            // Old unit icons are removed first. Then one 50x50 icon is added for each slot whose
            // unit id has a value. Empty slots are skipped, so fewer icons than slots can appear.
            guestSquadIcon.DeleteUnitIcon();
            foreach (KeyValuePair<int, long?> unitId in squadEntity.SquadPlayerUnitIds)
            {
                if (unitId.Value.HasValue)
                {
                    //ユニットアイコン
                    var unitIcon = UnitIcon.GetInstance(UnitService.Instance.GetUnit(unitId.Value.Value), true, true);
                    //編成ユニットのアイコンが居ない状態で、ゲストだった場合に名前の長さがおかしいので対応
                    unitIcon.PreferredSize = new Vector2(50f, 50f);
                    unitIcon.UnitIconWidth = 50f;

                    unitIcon.SetUnitAbilityFadeMode(UnitAbilityIconFadeMode.DoNotFade);
                    //得意クラス表示
                    unitIcon.ShowGoodAt();
                    guestSquadIcon.AddUnitIcon(unitIcon);
                }
            }
            // The guardian is optional. A null result hides the guardian slot instead of adding an
            // icon.
            var guardian = squadEntity.GetGuardian();
            //ガチャ初手の狩人の編成とかでNullになる場合がある
            if (guardian != null)
            {
                //編成ガーディアン 
                var guardianIcon = GuardianIcon.GetInstance(squadEntity.GetGuardian(), GuardianIcon.UsingSituation.SquadDetail);
                // The guardian icon is sized to 50x50 through its RectTransform, matching the unit
                // icons.
                guardianIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(50f, 50f);
                guestSquadIcon.AddGuardianIcon(guardianIcon);
            }
            else
            {
                guestSquadIcon.HideGuardianIcon();
            }
        }
        /// <summary>
        /// ゲストスクワッドのアイコンに相手の情報を設定する
        /// </summary>
        /// <param name="guestSquadEntity"></param>
        /// <param name="friendId"></param>
        private void SetOtherGuestSquadInfo(GuestSquadEntity  guestSquadEntity, long friendId)
        {
            // Same layout as SetGuestSquadInfo, but fed from another player's GuestSquadEntity.
            // The squad is also handed to the icon, units come from GetAllUnits with null entries
            // skipped, and the detail dialog opens from the entity itself.
            guestSquadIcon.Bind();
            
            // 置いてる編成画面に行くやつ非表示
            guestSquadIcon.PartyEditStateButton.gameObject.SetActive(false);
            // 詳細ボタン表示
            compositeDisposable?.Dispose();
            compositeDisposable = new CompositeDisposable();
            guestSquadIcon.InformationButton.OnClickDisposables(async _ =>
            {
                //詳細ボタン　クリック
                await SquadDetailDialog.ShowDialog(guestSquadEntity, this);
            }, compositeDisposable);

            guestSquadIcon.Squad = guestSquadEntity;
            guestSquadIcon.Name = guestSquadEntity.GetName();
            guestSquadIcon.TotalPower = guestSquadEntity.GetTotalPower().ToString();

            // 活躍度
            guestSquadIcon.Activity = guestSquadEntity.GetActivityAdjust().ToString();

            guestSquadIcon.DeleteUnitIcon();
            foreach (var unit in guestSquadEntity.GetAllUnits())
            {
                if (unit != null)
                {
                    //ユニットアイコン
                    var unitIcon = UnitIcon.GetInstance(unit, true, true);
                    //編成ユニットのアイコンが居ない状態で、ゲストだった場合に名前の長さがおかしいので対応
                    unitIcon.PreferredSize = new Vector2(50f, 50f);
                    unitIcon.UnitIconWidth = 50f;

                    unitIcon.SetUnitAbilityFadeMode(UnitAbilityIconFadeMode.DoNotFade);
                    //得意クラス表示
                    unitIcon.ShowGoodAt();
                    guestSquadIcon.AddUnitIcon(unitIcon);
                }
            }
            var guardian = guestSquadEntity.GetGuardian();
            //ガチャ初手の狩人の編成とかでNullになる場合がある
            if (guardian != null)
            {
                //編成ガーディアン 
                var guardianIcon = GuardianIcon.GetInstance(guestSquadEntity.GetGuardian(), GuardianIcon.UsingSituation.SquadDetail);
                guardianIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(50f, 50f);
                guestSquadIcon.AddGuardianIcon(guardianIcon);
            }
            else
            {
                guestSquadIcon.HideGuardianIcon();
            }
        }
        /// <summary>
        /// プロフィールのボイスを再生させる
        /// </summary>
        /// <param name="unitId"></param>
        private void PlayProfileVoice(long unitId)
        {
            // Picks one of three voice keys at random. Next(0, 3) returns 0, 1 or 2, one value per
            // array entry.
            string[] voiceStr = { "hm_006" , "hm_007" , "hm_008" };
            System.Random rundom = new System.Random();
            int voiceIndex = rundom.Next(0, 3);

            // The path is built as unitId/unitId_key.mp3. For example, unit 1234 with index 2
            // gives "1234/1234_hm_008.mp3".
            var currentVoiceSetting = VoiceSetting.CreateInstance($"{unitId}/{unitId}_{voiceStr[voiceIndex]}.mp3");

            // Any voice still playing is stopped first, so repeated taps do not overlap.
            VoiceManager.Instance.StopVoice();
            currentVoiceSetting.PlayVoice();
        }
        /// <summary>
        /// 肩書を切り替える
        /// </summary>
        /// <param name="first"></param>
        /// <param name="firstId"></param>
        /// <param name="second"></param>
        /// <param name="secondId"></param>
        /// <param name="third"></param>
        /// <param name="thirdId"></param>
        /// <param name="textColor"></param>
        /// <param name="plate"></param>
        /// <param name="plateId"></param>
        private void ChangeDegree(
            string first,
            long firstId,
            string second,
            long? secondId,
            string third,
            long thirdId,
            ProfileDegreeWordColorType textColor,
            Sprite plate,
            long plateId)
        {
            // Callback from the title dialog. It sets isChangeProfile and replaces every working
            // title field and the plate shown. Nothing is sent to the server until the decide
            // button.
            isChangeProfile = true;

            degreeText.text = first + second + third;

            degreeColorType = textColor;
            // The colour is looked up from the new type. degreeWordColor still holds the saved
            // colour for cancel.
            degreeText.color = GetDegreeWordColor(this.degreeColorType);

            degreeFirstWord = first;
            degreeSecondWord = second;
            degreeThirdWord = third;

            degreeFirstWordId = firstId;
            // A null second word id becomes 0, which the decide button turns back into null for
            // SaveProfile.
            degreeSecondWordId = (secondId == null) ? 0 : (long)secondId;
            degreeThirdWordId = thirdId;

            degreePlateImage.sprite = plate;
            degreePlateId = plateId;
        }
        /// <summary>
        /// テーマを切り替える
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="name"></param>
        /// <param name="resourcePath"></param>
        /// <returns></returns>
        private async Task ChangeTheme(long Id, string name, string resourcePath)
        {
            // The flag, id and name change before the await. The theme name therefore updates at
            // once, and the background follows when its image has loaded.
            isChangeProfile = true;

            themeId = Id;
            themaText.text = name;
            backGroundImage.sprite = await BackgroundImageSetting.CreateInstance(resourcePath).Load(true);           
        }
        /// <summary>
        /// スタンプを切り替える
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="sprite"></param>
        private void ChangeStamp(long Id, Sprite sprite)
        {
            // The stamp sprite arrives already loaded from the stamp dialog.
            isChangeProfile = true;

            stampId = Id;
            stampImage.sprite = sprite;
        }
        /// <summary>
        /// お気に入りユニットを変更する
        /// </summary>
        /// <param name="favoriteUnit"></param>
        private async Task ChangeFavoriteUnit(HomeUnitEntity favoriteUnit)
        {
            // homeUnitInfo is replaced by the dialog's entity, so the save and the voice playback
            // use the new unit. curentUnitInfo keeps the saved unit for cancel.
            isChangeProfile = true;
            this.homeUnitInfo = favoriteUnit;

            // Loads the stand sprite for the chosen id and variation, then applies the same
            // percentage scale as at setup.
            var unitStandSprite = await (UnitStandImageSetting.CreateInstance(favoriteUnit.UnitId, favoriteUnit.VariationNo)).Load(true);
            ResourceViewSettingEntity settingEntity = Model.Resource.GetUnitResourceViewSetting(favoriteUnit.UnitId, favoriteUnit.VariationNo);
            ImageUtility.SetStandImage(
                  this.standImage,
                  unitStandSprite,
                  settingEntity,
                  false,
                  true);
            int expScale = Model.Resource.GetUnitResourceViewSetting(favoriteUnit.UnitId, favoriteUnit.VariationNo).ProfileStandImageScale;
            this.standImage.transform.localScale = new Vector3(1.0f * (0.01f * expScale), 1.0f * (0.01f * expScale), 1.0f * (0.01f * expScale));

            // An empty unit entity is built only to read the name, attribute and rarity for the
            // labels.
            var unitEntity = UnitService.Instance.CreateEmptyUnitEntity(favoriteUnit.UnitId, favoriteUnit.VariationNo, 1);

            favoriteUnitName.text = unitEntity.UnitName;
            AdujstmentTextSize(favoriteUnitName);

            // レアリティと属性のアイコン設定
            var unitIconSprites = UnitIconResourceCache.Instance.UnitRarityIconSet;
            elementalIconImage.sprite = unitIconSprites.GetElemental(unitEntity.BattleAttribute);
            ChangeUnitRarityIconActive(unitEntity.Rarity);

            unitHeartIcon.SetUnit((long)unitEntity.UnitId);

            // The favourite dialog is hidden only after the stand image and labels have been
            // updated.
            _favoUniteDialog.Hide();
        }
        /// <summary>
        /// ユーザーIDのコピーを行う処理
        /// </summary>
        /// <param name="text"></param>
        /// <param name="model"></param>
        private void OnAndroidClipBoardCopy(string text,SceneViewModel model)
        {
            // Reaches the Android clipboard through JNI. The current activity is read from
            // UnityPlayer, and the clipboard work is posted to the activity's UI thread with
            // runOnUiThread.
            AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                // Gets the clipboard system service and sets a plain-text ClipData labelled "clip
                // text" that holds the id.
                AndroidJavaObject clipbord = currentActivity.Call<AndroidJavaObject>("getSystemService", "clipboard");

                AndroidJavaClass clipdataClass = new AndroidJavaClass("android.content.ClipData");
                AndroidJavaObject clipData = clipdataClass.CallStatic<AndroidJavaObject>("newPlainText", "clip text", text);
                clipbord.Call("setPrimaryClip", clipData);
                // The Java references are disposed inside the runnable, after the clip has been
                // set.
                unityPlayerClass.Dispose();
                unityPlayerClass = null;
                currentActivity.Dispose();
                currentActivity = null;
            }));

            // The confirmation dialog appears right after the runnable is posted, without waiting
            // for it to run.
            model.ShowMessageDialog(
            "プレイヤーIDのコピー",
            "IDをコピーしました");
        }
        /// <summary>
        /// 肩書の文字色をきめる
        /// </summary>
        /// <param name="colorType">色のタイプ</param>
        private Color GetDegreeWordColor(ProfileDegreeWordColorType colorType)
        {
            // Maps each colour type to a fixed HTML colour through
            // ColorUtility.TryParseHtmlString. Any type not listed falls back to black, the same
            // as Black.
            Color color;
            switch (colorType)
            {
                case ProfileDegreeWordColorType.Black:
                    ColorUtility.TryParseHtmlString("#000000", out var black);// 1.黒
                    return black;
                case ProfileDegreeWordColorType.Brown:
                    ColorUtility.TryParseHtmlString("#a52a2a", out var brown);// 2.茶色
                    return brown;
                case ProfileDegreeWordColorType.Red:
                    ColorUtility.TryParseHtmlString("#df0000", out var red);// 3.赤
                    return red;
                case ProfileDegreeWordColorType.Purple:
                    ColorUtility.TryParseHtmlString("#c700df", out var purple);// 4.紫色
                    return purple;
                case ProfileDegreeWordColorType.Blue:
                    ColorUtility.TryParseHtmlString("#0015df", out var deepBlue);// 5.青色
                    return deepBlue;
                case ProfileDegreeWordColorType.LightBlue:
                    ColorUtility.TryParseHtmlString("#0079df", out var blue);// 6.水色
                    return blue;
                case ProfileDegreeWordColorType.Orange:
                    ColorUtility.TryParseHtmlString("#e36b00", out var orange);// 7.オレンジ色
                    return orange;
                case ProfileDegreeWordColorType.Green:
                    ColorUtility.TryParseHtmlString("#1a7d00", out var green);// 8.緑色
                    return green;
                default:
                    ColorUtility.TryParseHtmlString("#000000", out color);// 1.黒
                    return color;
            }
        }
        /// <summary>
        /// ユニット名の文字数に対応してフォントサイズを変更する
        /// </summary>
        /// <param name="unitName"></param>
        private void AdujstmentTextSize(Text unitName)
        {

            // Names longer than adjustmentUnitNameCount, which is 12 characters, switch to wrap
            // and best fit so the text shrinks to fit. A 13-character name takes this branch and a
            // 12-character one does not. Shorter names go back to overflow with best fit off,
            // which matters because the same Text is reused whenever the favourite changes.
            if (unitName.text.Length > adjustmentUnitNameCount)
            {
                // WrapMode.Overflowを使っていると　以下の自動調整がきかないので一時的にオンにする
                unitName.horizontalOverflow = HorizontalWrapMode.Wrap;
                unitName.resizeTextForBestFit = true;
            }
            else
            {
                unitName.horizontalOverflow = HorizontalWrapMode.Overflow;
                unitName.resizeTextForBestFit = false;
            }
        }
        /// <summary>
        /// 肩書のテキストカラーリスト
        /// </summary>
        List<Color> wordColorList = new List<Color>(
           System.Enum.GetNames(typeof(ProfileDegreeWordColorType)).Length
            );
    }
}
