/*
 * Shows the ranking of one vote event inside a dialog frame, one section at a time. Initialize
 * copies the section-to-candidates map from the show parameter and wires the close, previous and
 * next buttons. It then displays the requested section and, while the server clock is inside the
 * event's mask window, shows a mask over the list. Each section gets its own ScrollRect, kept by
 * section id and switched on or off as the user pages between sections. A per-section coroutine
 * fills it: it sorts the candidates, gives tied vote counts the same rank, and lays them out as
 * one first-place icon per candidate, two-slot rows for second and third place, and three-slot
 * rows below that. The coroutine watches a shared CancellationTokenSource, which Cancel clears
 * when the dialog closes or the panel is undeployed.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Vote;
using GeServerAgent.Model.Entity.Define;
using Gemini.Vote;

namespace Gemini
{
    /// <summary>
    /// 投票イベントのランキングPanel
    /// </summary>
    public class VoteEventRankingPanel : DialogPanelBase<VoteEventRankingDialog, VoteEventRankingDialog.ShowParameter>
    {
        /// <summary>
        /// セクション名
        /// </summary>
        [SerializeField]
        Text SectionName;
        /// <summary>
        /// 投票期間
        /// </summary>
        [SerializeField]
        Text VotingPeriodText;
        /// <summary>
        /// ランキングリスト
        /// </summary>
        [SerializeField] Transform VoteRankingList;
        /// <summary>
        /// 前へボタン
        /// </summary>
        [SerializeField] Button PrevButton;
        /// <summary>
        /// 次へボタン
        /// </summary>
        [SerializeField] Button NextButton;
        /// <summary>
        /// 閉じるボタン
        /// </summary>
        [SerializeField] Button CloseButton;
        /// <summary>
        /// セクションのテンプレート
        /// </summary>
        [SerializeField] ScrollRect CommonScrollView;
        /// <summary>
        /// 1位のアイコンのPrefab
        /// </summary>
        [SerializeField] VoteEventRankingFirstIcon FirstIconPrefab;
        /// <summary>
        /// 2位3位のアイコンのPrefab
        /// </summary>
        [SerializeField] VoteEventRankingSecondAndThirdIcon SecondAndThirdIconPrefab;
        /// <summary>
        /// それ以外のアイコンのPrefab
        /// </summary>
        [SerializeField] VoteEventRankingOtherIcon OtherIconPrefab;
        /// <summary>
        /// それ以外のアイコンPrefab FOR サウンド
        /// </summary>
        [SerializeField] VoteEventRankingOtherIconForSound OtherIconForSoundPrefab;
        /// <summary>
        /// 中間結果を表示している期間に出すマスク
        /// </summary>
        [SerializeField]
        GameObject MaskArea;
        /// <summary>
        /// マスク文章に表示するランキング発表日
        /// </summary>
        [SerializeField]
        Text MaskText2;
        /// <summary>
        /// マスク文章に表示する中間結果日
        /// </summary>
        [SerializeField]
        Text MaskText3;

        /// <summary>
        /// Candidates of every section, keyed by the section entity. Initialize fills it once, and
        /// SetRanking looks entries up by section id rather than by entity.
        /// </summary>
        private Dictionary<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> contentDic = new Dictionary<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>>();
        private long currentSectionId;
        /// <summary>
        /// Section ids in the order the show parameter's keys were enumerated. The previous and
        /// next buttons step through this list with wrap-around.
        /// </summary>
        private List<long> sections;
        /// <summary>
        /// One ScrollRect per section id. It is created the first time a section is shown and
        /// reused after that, so its icons stay in place.
        /// </summary>
        private Dictionary<long, ScrollRect> sectionObjects = new Dictionary<long, ScrollRect>();
        /// <summary>
        /// Icon-building enumerators cached by section id. Handing the same enumerator to
        /// StartCoroutine again continues it from its saved state instead of building the section
        /// from the start.
        /// </summary>
        private Dictionary<long, IEnumerator> sectionCoroutins = new Dictionary<long, IEnumerator>();
        /// <summary>
        /// Atlas for sound album sprites. OnPanelDeploy awaits its initialization, and the sound
        /// album branches of the icon builders read sprites from it.
        /// </summary>
        SoundAlbumAtlasSetting soundAlbumAtlasSetting = new SoundAlbumAtlasSetting();
        /// <summary>
        /// Shared by all sections. MakeCandidateIcon replaces it each time it starts, and Cancel
        /// cancels, disposes and clears it, which makes a running icon loop stop at its next check.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// These three fields hold the most recently made row of each icon kind. Each builder
        /// reassigns its field either to a new row or to content's last child.
        /// </summary>
        private VoteEventRankingSecondAndThirdIcon secondAndThirdIcon;
        private VoteEventRankingOtherIcon otherIcon;
        private VoteEventRankingOtherIconForSound otherIconForSound;

        public override bool UseDialogFrame => true;

        // 初期順位(beforeQuantity,currentRankの初期化)
        private int FirstRank => 1;
        // 順位
        private byte Rank1 => 1;
        /// <summary>
        /// Compared with the int rank computed in MakeCandidateIcon. Because ranks skip numbers
        /// after ties, a section may have no rank 2 at all.
        /// </summary>
        private byte Rank2 => 2;
        private byte Rank3 => 3;
        // 順位ごとの展示量
        private byte SecondAndThirdBlockCount => 2;
        // その他の展示量
        private byte OtherBlockCount => 3;
        // 最初から生成する数
        private byte InitialInstantiateCount => 6;

        /// <summary>
        /// Direction passed to GetNextSectionId by the previous and next buttons.
        /// </summary>
        enum Change
        {
            Prev,
            Next,
        }

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                // 16:9を超えるアスペクト比ならパネルを拡大する
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
            // HomeModel is passed to the atlas setup. Because of the await, deployment finishes
            // only once sound album sprites can be looked up.
            var homeModel = SceneModel.FindModel<HomeModel>();

            await soundAlbumAtlasSetting.Initialize(homeModel);
        }

        public void Refresh()
        {

        }

        private void Bind()
        {
            // 閉じる
            CloseButton.OnClick(_ =>
            {
                // Cancel runs before Hide so any running icon loop finds the token source cleared
                // and ends at its next iteration.
                Cancel();
                _parentDialog.Hide();
            });

            // 前へ
            PrevButton.OnClick(_ =>
            {
                // Paging wraps around: Prev on the first section goes to the last, and Next on the
                // last goes to the first.
                var nextSectionId = GetNextSectionId(Change.Prev);
                SetRanking(nextSectionId);
            });

            // 次へ
            NextButton.OnClick(_ =>
            {
                var nextSectionId = GetNextSectionId(Change.Next);
                SetRanking(nextSectionId);
            });
        }

        /// <summary>
        /// Expects contentDic to be empty, which OnPanelUndeploy ensures, because each section key
        /// is added with Dictionary.Add.
        /// </summary>
        public void Initialize(VoteEventRankingDialog.ShowParameter showParameter)
        {
            Bind();
            foreach (var content in showParameter.VoteContents)
            {
                contentDic.Add(content.Key, content.Value);
            }
            // The section order used for paging is simply the enumeration order of VoteContents'
            // keys.
            sections = showParameter.VoteContents.Keys.Select((section) => section.Id).ToList();
            // Seeding currentSectionId with the target id means SetRanking's hide step looks up
            // the section that is about to be shown, not some earlier one.
            currentSectionId = showParameter.SectionId;
            SetRanking(currentSectionId);
            var voteEvent = GeServerAgent.Model.Service.VoteEventService.Instance.GetCurrentVoteEvent();
            var now = GeServerAgent.ServerProvider.Model.Time.NowOnServer;
            // The mask is shown only when an event exists and MaskStartAt <= now < MaskEndAt in
            // server time. At exactly MaskEndAt the mask is already off.
            if (voteEvent == null || voteEvent.MaskStartAt.CompareTo(now) > 0 || voteEvent.MaskEndAt.CompareTo(now) <= 0)
            {
                OffMask();
            }
            else
            {
                OnMask(voteEvent);
            }
        }

        /// <summary>
        /// Fills the two mask lines as month/day: the date the final result appears
        /// (DisplayStartAt), and the date of the intermediate figures shown, one day before
        /// MaskStartAt.
        /// </summary>
        private void OnMask(VoteEventEntity voteEvent)
        {
            MaskText2.text = voteEvent.DisplayStartAt.ToString("MM/dd") + "の最終結果をお楽しみに！";
            MaskText3.text = "※現在表示内容は" + voteEvent.MaskStartAt.AddDays(-1).ToString("MM/dd") + "時点の中間結果です。";
            MaskArea.SetActive(true);
        }

        private void OffMask()
        {
            MaskArea.SetActive(false);
        }

        /// <summary>
        /// nextSectionIdのランキングを表示する
        /// </summary>
        /// <param name="nextSectionId"></param>
        private void SetRanking(long nextSectionId)
        {
            // Lookup is by section id. For an unknown id, FirstOrDefault returns a default pair
            // whose Key is null, so the method returns and nothing changes, including
            // currentSectionId.
            var currentSection = contentDic.FirstOrDefault((content) => content.Key.Id == nextSectionId);
            if (currentSection.Key == null)
            {
                return;
            }
            SectionName.text = currentSection.Key.SectionName;
            var now = GeServerAgent.ServerProvider.Model.Time.NowOnServer;
            // Once the section's EndAt has passed, the voting-period line is hidden. Until then it
            // shows EndAt down to the minute.
            if (currentSection.Key.EndAt.CompareTo(now) < 0)
            {
                VotingPeriodText.gameObject.SetActive(false);
            }
            else
            {
                VotingPeriodText.text = $"投票期間：{currentSection.Key.EndAt.ToString("yyyy年MM月dd日 HH時mm分")}まで";

                VotingPeriodText.gameObject.SetActive(true);
            }

            // Must run before currentSectionId is overwritten, because this step hides the
            // ScrollRect of the section being left.
            if (sectionObjects.Keys.Contains(currentSectionId))
            {
                sectionObjects[currentSectionId].gameObject.SetActive(false);
            }

            currentSectionId = nextSectionId;

            // A section shown before already has its ScrollRect and is simply re-enabled. A new
            // section gets its ScrollRect in MakeSectionObj.
            if (sectionObjects.Keys.Contains(currentSectionId))
            {
                sectionObjects[currentSectionId].gameObject.SetActive(true);
            }

            // Builds or resumes the icons even when the section already has its ScrollRect.
            MakeSectionObj(currentSection);
        }

        /// <summary>
        /// Sectionオブジェクトを生成する(ScrollRectはセクションごとに必要)
        /// </summary>
        /// <param name="currentSection">ランキングで表示するセクションの内容</param>
        private void MakeSectionObj(KeyValuePair<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> currentSection)
        {
            //　現在のセクションのオブジェクトを生成する
            ScrollRect sectionObject;
            // Reads the currentSectionId field, so SetRanking must update it before this call.
            if (!sectionObjects.Keys.Contains(currentSectionId))
            {
                // Each section gets its own copy of the common scroll view under the ranking list.
                sectionObject = Instantiate(CommonScrollView, VoteRankingList);
                sectionObjects.Add(currentSectionId, sectionObject);
                gameObject.SetActive(true);

            }
            else
            {
                sectionObject = sectionObjects.First((a) => a.Key == currentSectionId).Value;
            }

            //　現在動いているコルーチンの削除
            if (sectionCoroutins.Count != 0)
            {
                // Stops every cached coroutine, so only the section being shown keeps adding
                // icons.
                foreach (var coroutin in sectionCoroutins)
                {
                    StopCoroutine(coroutin.Value);
                }
            }
            //　コルーチンの呼び出し準備
            if (!sectionCoroutins.Any((a) => a.Key == currentSection.Key.Id))
            {
                // The enumerator is made once per section and bound to that section's ScrollRect
                // content. Later visits start the same cached enumerator again.
                sectionCoroutins.Add(currentSection.Key.Id, MakeCandidateIcon(sectionObject.content, currentSection));
            }

            //　コルーチンの呼び出し
            StartCoroutine(sectionCoroutins.First((a) => a.Key == currentSection.Key.Id).Value);
        }

        /// <summary>
        /// Sectionの内容ごとのアイコンを生成する
        /// </summary>
        /// <param name="content"></param>
        /// <param name="currentSection"></param>
        private IEnumerator MakeCandidateIcon(Transform content, KeyValuePair<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> currentSection)
        {
            // Runs on the enumerator's first step. The previous source is disposed and replaced,
            // so Cancel affects the most recently started build.
            tokenSource?.Dispose();
            tokenSource = new CancellationTokenSource();
            // Returns null for a section type without a sort rule, which ends the coroutine with
            // no icons.
            var candidates = SortCandidatates(currentSection);
            if (candidates == null)
            {
                yield break;
            }
            // Competition ranking: the rank changes only when the vote count drops, and then jumps
            // to the position. Quantities 10, 10, 8, 8, 5 give ranks 1, 1, 3, 3, 5, so both 10s
            // get first-place icons and no rank 2 is shown.
            long beforeQuantity = candidates.First().VoteQuantity;
            int currentRank = FirstRank;
            int secondAndThirdCount = 0;
            int otherCount = 0;
            VotePageModel voteModel = null;
            // Each pass checks the token source first. A null or cancelled source ends the build,
            // keeping the icons made so far.
            for (int i = 0; i < candidates.Count(); i++)
            {
                // コルーチンを中断
                if (tokenSource == null || tokenSource.IsCancellationRequested)
                {
                    yield break;
                }
                // ムービー素材取得化
                if (currentSection.Key.SectionType == VoteSectionType.MOB && voteModel == null)
                {
                    // The model that supplies movie sprites is looked up once, on the first MOB
                    // candidate, and passed to every icon builder. For other section types it
                    // stays null.
                    voteModel = SceneModel.FindModel<VotePageModel>();
                }
                // 投票数が異なったら順位を更新
                if (candidates[i].VoteQuantity < beforeQuantity)
                {
                    // i + 1 is the 1-based position, which is why ranks skip numbers after ties.
                    currentRank = i + 1;
                }
                // １位のアイコン生成
                if (currentRank == Rank1)
                {
                    MakeFirstIcon(content, currentSection, candidates[i], soundAlbumAtlasSetting, voteModel);
                }
                // 2位3位のアイコン生成
                else if (currentRank == Rank2 || currentRank == Rank3)
                {
                    // One counter covers ranks 2 and 3 together, so a third-place candidate can
                    // fill the right slot of a row started by a second-place one.
                    secondAndThirdCount++;
                    MakeOrSetSecondAndThirdIcon(content, currentSection, candidates[i], soundAlbumAtlasSetting, voteModel, secondAndThirdCount, currentRank);
                }
                // それ以降のアイコン生成
                else
                {
                    // Counted across every rank below third, so three-slot rows keep filling
                    // across rank changes.
                    otherCount++;
                    // サウンドアルバム
                    if (currentSection.Key.SectionType == VoteSectionType.SOUND_ALBUM)
                    {
                        MakeOrSetOtherIconForSound(content, currentSection, candidates[i], soundAlbumAtlasSetting, voteModel, otherCount, currentRank);
                    }
                    else
                    {
                        MakeOrSetOtherIcon(content, currentSection, candidates[i], soundAlbumAtlasSetting, voteModel, otherCount, currentRank);
                    }
                }
                // Updated after the icon call so the next candidate is compared with this one's
                // count.
                beforeQuantity = candidates[i].VoteQuantity;
                // アイコンの生成量が多いので、オブジェクトの生成は都度行う
                if (i > InitialInstantiateCount)
                {
                    // Candidates at i = 0 to 7 are built in the first frame. From i = 7 on, the
                    // loop yields after each candidate, so the rest appear one per frame.
                    yield return null;
                }
            }
        }

        #region 順位ごとの生成制御

        /// <summary>
        /// １位のオブジェクト生成
        /// </summary>
        /// <param name="content">the scroll transform</param>
        /// <param name="currentSection">Section</param>
        /// <param name="candidate">表示内容</param>
        private async void MakeFirstIcon(Transform content, KeyValuePair<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> currentSection, VoteEventSectionContentEntity candidate, SoundAlbumAtlasSetting soundAlbumAtlasSetting, VotePageModel voteModel)
        {
            // Instantiate and Initialize run before any await, so the icon takes its place among
            // content's children in loop order even when its sprite arrives later.
            var icon = Instantiate<VoteEventRankingFirstIcon>(FirstIconPrefab, content);
            icon.Initialize(currentSection.Key.SectionType, candidate.UnitEntity, candidate.GuardianEntity, candidate.AccessoryEntity, candidate.ItemEntity, candidate.SoundEntity, candidate.MobEntity, candidate.VoteQuantity);
            // Only sound album and MOB sections get a sprite here; icons of other types keep what
            // Initialize set.
            if (currentSection.Key.SectionType == VoteSectionType.SOUND_ALBUM)
            {
                // サウンドアルバムは縦長
                // アセットバンドルから画像を取得
                icon.SetSprite(soundAlbumAtlasSetting.GetSprite(candidate.SoundEntity.imagePath), VoteEventRankingIconBase.Rank.First, currentSection.Key.SectionType);
            }
            else if (currentSection.Key.SectionType == VoteSectionType.MOB)
            {
                // ムービーの場合は、move素材の取得が必要
                var spriteMovie = await voteModel.GetMobIconSprite(candidate.MobEntity.resourcePath);
                // Runs after the awaited fetch, possibly in a later frame than the icon's
                // creation.
                icon.SetSprite(spriteMovie, VoteEventRankingIconBase.Rank.First, currentSection.Key.SectionType);
            }
        }

        /// <summary>
        /// ２、3位のオブジェクト生成
        /// </summary>
        /// <param name="content">the scroll transform</param>
        /// <param name="currentSection">Section</param>
        /// <param name="candidate">表示内容</param>
        /// <param name="secondAndThirdCount">二位と三位の生成数</param>
        /// <param name="currentRank">現在の順位</param>
        private async void MakeOrSetSecondAndThirdIcon(Transform content, KeyValuePair<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> currentSection, VoteEventSectionContentEntity candidate, SoundAlbumAtlasSetting soundAlbumAtlasSetting, VotePageModel voteModel, int secondAndThirdCount, int currentRank)
        {
            // Odd counts open a row on the left and even counts fill the right. For example, count
            // 1 is left, 2 is right, and 3 is the left slot of a new row.
            bool isFirstBlock = secondAndThirdCount % SecondAndThirdBlockCount == 1;
            var position = isFirstBlock ? VoteEventRankingIconBase.Position.Left : VoteEventRankingIconBase.Position.Right;
            // Any rank other than 2 that reaches this method is shown as third.
            var rank = currentRank == Rank2 ? VoteEventRankingIconBase.Rank.Second : VoteEventRankingIconBase.Rank.Third;
            if (isFirstBlock)
            {
                // The next call finds the row made here as the last child of content and fills
                // its right slot.
                secondAndThirdIcon = Instantiate<VoteEventRankingSecondAndThirdIcon>(SecondAndThirdIconPrefab, content);
            }
            else
            {
                // Relies on the row opened by the previous call still being content's last child.
                // Rows are created synchronously before any await, and ranks arrive in order, so
                // no other icon is added in between.
                secondAndThirdIcon = content.GetChild(content.childCount - 1).GetComponent<VoteEventRankingSecondAndThirdIcon>();
            }
            var icon = secondAndThirdIcon;

            icon.Initialize(currentSection.Key.SectionType, candidate.UnitEntity, candidate.GuardianEntity, candidate.AccessoryEntity, candidate.ItemEntity, candidate.SoundEntity, candidate.MobEntity, candidate.VoteQuantity, position, rank);
            if (currentSection.Key.SectionType == VoteSectionType.SOUND_ALBUM)
            {
                // サウンドアルバムは特殊(画像の大きさが違う)
                // アセットバンドルから画像を取得
                icon.SetSprite(soundAlbumAtlasSetting.GetSprite(candidate.SoundEntity.imagePath), rank, position, currentSection.Key.SectionType);
            }
            else if (currentSection.Key.SectionType == VoteSectionType.MOB)
            {
                // ムービーの場合は、move素材の取得が必要
                var spriteMovie = await voteModel.GetMobIconSprite(candidate.MobEntity.resourcePath);
                icon.SetSprite(spriteMovie, rank, position, currentSection.Key.SectionType);
            }
        }

        /// <summary>
        /// ４位以下のオブジェクト生成
        /// </summary>
        /// <param name="content">the scroll transform</param>
        /// <param name="currentSection">Section</param>
        /// <param name="candidate">表示内容</param>
        /// <param name="otherCount">４位以下の生成数</param>
        /// <param name="currentRank">現在の順位</param>
        private async void MakeOrSetOtherIcon(Transform content, KeyValuePair<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> currentSection, VoteEventSectionContentEntity candidate, SoundAlbumAtlasSetting soundAlbumAtlasSetting, VotePageModel voteModel, int otherCount, int currentRank)
        {
            // otherCount mod 3 picks the slot: 1 starts a new row on the left, 2 is center and 0
            // is right. For example, counts 4, 5 and 6 fill the second row's left, center and
            // right.
            if (otherCount % OtherBlockCount == 1)
            {
                // The next two calls find the row made here as the last child of content and
                // fill its Center and Right slots.
                otherIcon = Instantiate<VoteEventRankingOtherIcon>(OtherIconPrefab, content);
            }
            else
            {
                // 同じ行のアイコンはこのcontentの最後の子
                otherIcon = content.GetChild(content.childCount - 1).GetComponent<VoteEventRankingOtherIcon>();
            }
            var icon = otherIcon;

            // Uses the same slot rule as the row choice above. Sprites are set here only for MOB
            // sections, because sound album sections go to MakeOrSetOtherIconForSound.
            var position = otherCount % OtherBlockCount == 1 ? VoteEventRankingIconBase.Position.Left : (otherCount % OtherBlockCount == 2 ? VoteEventRankingIconBase.Position.Center : VoteEventRankingIconBase.Position.Right);
            icon.Initialize(currentSection.Key.SectionType, candidate.UnitEntity, candidate.GuardianEntity, candidate.AccessoryEntity, candidate.ItemEntity, candidate.SoundEntity, candidate.MobEntity, candidate.VoteQuantity, position, currentRank);
            if (currentSection.Key.SectionType == VoteSectionType.MOB)
            {
                // ムービーの場合は、move素材の取得が必要
                var spriteMovie = await voteModel.GetMobIconSprite(candidate.MobEntity.resourcePath);
                icon.SetSprite(spriteMovie, VoteEventRankingIconBase.Rank.Other, position, currentSection.Key.SectionType);
            }
        }

        /// <summary>
        /// ４位以下のオブジェクト生成　フォー サウンドアルバム
        /// サウンドアルバムだけImageの大きさが異なるため
        /// </summary>
        /// <param name="content">the scroll transform</param>
        /// <param name="currentSection">Section</param>
        /// <param name="candidate">表示内容</param>
        /// <param name="otherCount">４位以下の生成数</param>
        /// <param name="currentRank">現在の順位</param>
        private void MakeOrSetOtherIconForSound(Transform content, KeyValuePair<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> currentSection, VoteEventSectionContentEntity candidate, SoundAlbumAtlasSetting soundAlbumAtlasSetting, VotePageModel voteModel, int otherCount, int currentRank)
        {
            // Same three-slot row rule as MakeOrSetOtherIcon, but using the sound album row
            // prefab.
            if (otherCount % OtherBlockCount == 1)
            {
                otherIconForSound = Instantiate<VoteEventRankingOtherIconForSound>(OtherIconForSoundPrefab, content);
            }
            else
            {
                otherIconForSound = content.GetChild(content.childCount - 1).GetComponent<VoteEventRankingOtherIconForSound>();
            }

            var position = otherCount % OtherBlockCount == 1 ? VoteEventRankingIconBase.Position.Left : (otherCount % OtherBlockCount == 2 ? VoteEventRankingIconBase.Position.Center : VoteEventRankingIconBase.Position.Right);
            otherIconForSound.Initialize(currentSection.Key.SectionType, candidate.UnitEntity, candidate.GuardianEntity, candidate.AccessoryEntity, candidate.ItemEntity, candidate.SoundEntity, candidate.MobEntity, candidate.VoteQuantity, position, currentRank);
            // Synchronous, unlike the MOB branches: the sprite comes straight from the atlas set
            // up in OnPanelDeploy.
            otherIconForSound.SetSprite(soundAlbumAtlasSetting.GetSprite(candidate.SoundEntity.imagePath), VoteEventRankingIconBase.Rank.Other, position);
        }
        #endregion

        /// <summary>
        /// 並び順のルールに従って候補者を並び替え
        /// ・複合条件とするソート
        ///    1.投票数
        ///    2.それぞれの条件
        ///    　　　キャラクター : レア度 > UnitIdソート
        ///        　ガーディアン : レア度 > GuardianIdソート
        ///        　アクセサリー : AccessoryType > レア度 > AccessoryIdソート
        ///        　アイテム : ItemType > レア度 > Idソート
        ///        　サウンド : 投票対象IDソート
        ///        　ムービー : 投票対象IDソート
        /// </summary>
        /// <param name="currentSection"></param>
        /// <returns></returns>
        private List<VoteEventSectionContentEntity> SortCandidatates(KeyValuePair<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> currentSection)
        {
            // Every case puts higher vote counts first and then applies a per-type tiebreak.
            // Candidates with equal votes still share a rank in MakeCandidateIcon, whatever order
            // the tiebreak gives them.
            switch (currentSection.Key.SectionType)
            {
                case VoteSectionType.UNIT:
                    // Among equal votes, higher rarity comes first, then lower unit id.
                    return currentSection.Value.OrderByDescending((candidate) => candidate.VoteQuantity)
                                           .ThenByDescending((candidate) => candidate.UnitEntity.Rarity)
                                           .ThenBy((candidate) => candidate.UnitEntity.UnitId).ToList();
                case VoteSectionType.GUARDIAN:
                    return currentSection.Value.OrderByDescending((candidate) => candidate.VoteQuantity)
                                               .ThenByDescending((candidate) => candidate.GuardianEntity.Rarity)
                                               .ThenBy((candidate) => candidate.GuardianEntity.GuardianId).ToList();
                // Among equal votes, order is by type ascending, then higher rarity, then lower
                // id; the item case below follows the same pattern.
                case VoteSectionType.ACCESSORY:
                    return currentSection.Value.OrderByDescending((candidate) => candidate.VoteQuantity)
                                               .ThenBy((candidate) => candidate.AccessoryEntity.AccessoryType)
                                               .ThenByDescending((candidate) => candidate.AccessoryEntity.Rarity)
                                               .ThenBy((candidate) => candidate.AccessoryEntity.AccessoryId).ToList();
                case VoteSectionType.ITEM:
                    return currentSection.Value.OrderByDescending((candidate) => candidate.VoteQuantity)
                                               .ThenBy((candidate) => candidate.ItemEntity.ItemType)
                                               .ThenByDescending((candidate) => candidate.ItemEntity.Rarity)
                                               .ThenBy((candidate) => candidate.ItemEntity.Id).ToList();
                // Sound albums, and movies below, break vote ties by ContentId alone.
                case VoteSectionType.SOUND_ALBUM:
                    return currentSection.Value.OrderByDescending((candidate) => candidate.VoteQuantity)
                                               .ThenBy((candidate) => candidate.ContentId).ToList();
                case VoteSectionType.MOB:
                    return currentSection.Value.OrderByDescending((candidate) => candidate.VoteQuantity)
                                               .ThenBy((candidate) => candidate.ContentId).ToList();
                default:
                    // Section types not listed here get null, which MakeCandidateIcon treats as
                    // nothing to show.
                    return null;
            }
        }


        /// <summary>
        /// 表示するセクションを変更する時に次のセクションのIDを取り出す
        /// </summary>
        /// <param name="change"></param>
        /// <returns></returns>
        private long GetNextSectionId(Change change)
        {
            // Finds currentSectionId's index and steps one way with wrap-around. With sections [5,
            // 8, 9] and current 5, Prev gives 9 and Next gives 8.
            var count = sections.Count;
            for (int i = 0; i < count; i++)
            {
                if (sections[i] == currentSectionId)
                {
                    switch (change)
                    {
                        case Change.Prev:
                            return i == 0 ? sections[count - 1] : sections[i - 1];
                        case Change.Next:
                            return i == count - 1 ? sections[0] : sections[i + 1];
                    }
                }
            }
            // If the current id is not in the list, both directions go to the first section.
            return sections[0];
        }

        /// <summary>
        /// パネルを隠す際に表示に使用したオブジェクトを全て消す
        /// </summary>
        protected override void OnPanelUndeploy()
        {
            // Cancels first so any running icon loop ends. It then empties the section list,
            // contents and ScrollRect map, so the next Initialize starts from empty data.
            Cancel();
            sections.Clear();
            contentDic.Clear();
            sectionObjects.Clear();
        }

        /// <summary>
        /// panelを消したときに呼び出す
        /// </summary>
        public void Cancel()
        {
            // Can be called more than once: after the first call tokenSource is null and nothing
            // happens.
            if (tokenSource != null)
            {
                if (!tokenSource.IsCancellationRequested)
                {
                    tokenSource.Cancel();
                }

                tokenSource.Dispose();
                // Setting the field to null is what the icon loop checks for at the top of each
                // iteration.
                tokenSource = null;
            }
        }
    }
}
