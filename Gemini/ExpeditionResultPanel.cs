/*
 * Shows and animates the outcome of one expedition. SetDisplayInfo first walks the point reward
 * chain with the gained points to find which rewards were earned and how many times the gauge
 * fills. It then runs two coroutines in parallel: one fills the gauge segment by segment and swaps
 * the next-reward icon, and the other drops in the result item icons one after another. When both
 * finish, or when the frame is clicked mid-animation, ShowResult sets the final gauge and opens
 * the dialog of earned rewards. isAnimating and tokenSource are shared across these paths to stop
 * the animations.
 */
using GeServerAgent.Model.Service;
using UnityEngine;
using Gemini.UI;
using Gemini.UI.Anim;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using System.Threading;
using System.Collections;
using UnityEngine.UI;
using System.Linq;
using UniRx;
using GeServerAgent.Model.Entity.Define;
using System.Threading.Tasks;
using System;
using GeServerAgent.Model.Entity.ViewModel.Item;
using System.Collections.Generic;
using Gemini.Expedition;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;

namespace Gemini
{
    /// <summary>
    /// 遠征結果確認パネルコンポーネント.
    /// </summary>
    public class ExpeditionResultPanel : DialogPanelBase<ExpeditionResultDialog, ExpeditionResultDialog.ShowParameter>
    {
        [SerializeField]
        private GameObject successGameObject = null;
        [SerializeField]
        private GameObject greatSuccessGameObject = null;
        [SerializeField]
        private GameObject superSuccessGameObject = null;
        [SerializeField]
        private GameObject successEffect = null;
        [SerializeField]
        private Button closeButton = null;
        [SerializeField]
        private Button reExpeditionButton = null;
        [SerializeField]
        private Slider resultSlider = null;
        [SerializeField]
        private Text acquisitionPoint = null;
        [SerializeField]
        private Text remainingPoint = null;
        /// <summary>
        /// A full-area button: clicking it during the animation skips to the final state.
        /// ShowResult hides it.
        /// </summary>
        [SerializeField]
        private Button frame = null;
        /// <summary>
        /// The number of rewards reached by the gained points, set by SetPointRewardInfo. It equals
        /// pointRewardList.Count, and SliderResult runs one more gauge segment than this.
        /// </summary>
        private int gaugeFullCount = 0;
        // ゲージ時間
        private const float gaugeUpSeconds = 1.0f;
        /// <summary>
        /// Set to true by SliderResult and to false by ShowResult. Both animation loops check it to
        /// stop early.
        /// </summary>
        private bool isAnimating = false;
        /// <summary>
        /// Its token stops the waits and animations of the item icons and the gauge. It is
        /// cancelled by a frame click and on undeploy, then set to null on undeploy.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();

        [SerializeField]
        private RectTransform content = null;
        [SerializeField]
        private ScrollRect resultScroll = null;
        // クエスト名
        [SerializeField]
        private Text qesutName = null;
        // ポイント報酬アイコン
        [SerializeField]
        private RectTransform pointRewardIcon = null;
        // 進捗度報酬情報ダイアログ
        [SerializeField]
        private ExpeditionPointRewardDialog pointRewardDialogPrefab = null;
        // ダイアログ
        private ExpeditionPointRewardDialog _pointRewardDialog = null;

        /// <summary>
        /// The rewards earned this time, in chain order. Neither this list nor gaugeFullCount is
        /// reset here, so SetDisplayInfo is meant to run once per panel.
        /// </summary>
        private List<ExpeditionPointRewardEntity> pointRewardList = new List<ExpeditionPointRewardEntity>();
        CommonIconList iconList = null;
        /// <summary>
        /// The item currently shown in pointRewardIcon. ShowResult compares it with the final next
        /// reward.
        /// </summary>
        IItemEntity iconItemInfo = null;

        /// <inheritdoc/>
        public override bool UseDialogFrame { get => true; }

        /// <inheritdoc/>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "遠征結果確認";

            // 閉じるボタンにイベントを設定する
            closeButton.OnClick(_ =>
            {
                _parentDialog.FadeOut();
            });

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override void OnPanelUndeploy()
        {
            // Refreshes the model's point reward data before the token is cancelled and dropped.
            SceneModel.FindModel<ExpeditionModel>().UpdatePointRewardInfo();

            tokenSource?.Cancel();
            tokenSource = null;
        }

        protected IEnumerator ShowItemSuccessive(IEnumerable<ExpeditionResultItemEntity> items)
        {
            // With no items the coroutine ends at once, with no wait.
            var count = items.Count(); ;
            if (count <= 0)
            {
                yield break;
            }

            var token = tokenSource.Token;

            var minDelay = 0.18f;
            var maxDelay = 0.28f;

            // 20 / count is integer division. Five items give 4 * 0.28 = 1.12, clamped to 0.28,
            // while 21 or more items give 0, clamped to 0.18. So up to 20 items use 0.28 s and
            // more items use 0.18 s.
            float delay = 20 / count * maxDelay;
            delay = Mathf.Clamp(delay, minDelay, maxDelay);

            yield return TimeNode.UI.Wait(0.5f, token);

            // Every icon coroutine starts together and waits delay * i. For example, five items
            // appear at 0, 0.28, 0.56, 0.84 and 1.12 s after the 0.5 s pause.
            var tasks = items.Select((icon, i) => Observable.FromCoroutine(_ => ShowItemIcon(delay * i, i, icon, token))
            );

            yield return Observable.WhenAll(tasks).ToYieldInstruction();
        }

        private IEnumerator ShowItemIcon(float delay, int index, ExpeditionResultItemEntity item, CancellationToken token)
        {
            yield return TimeNode.UI.Wait(delay, token);

            BaseItemEntity itemEntity = ItemService.Instance.GetMasterItem(item.ItemType, item.SubID, item.Quantity);
            var itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(resultScroll.content, itemEntity, buttonEnabled: false, rarityVisible: true);
            itemIcon.ShowItemQuantity(true);

            // ボーナスならボーナスアイコンを表示する
            if (item.IsBonus)
            {
                itemIcon.ShowBonusIcon();
            }
            // The icon stays hidden until the particle branch shows it, so it does not flash
            // before the effect.
            itemIcon.gameObject.SetActive(false);

            var rectTransform = itemIcon.transform as RectTransform;
            GameObject particle = null;
            // After cancellation, no particle is created and no sound is played.
            if (!token.IsCancellationRequested)
            {
                particle = UnityEngine.Object.Instantiate(AnimationPrefabCache.Instance.ItemParticle, itemIcon.transform).gameObject;
                (particle.transform as RectTransform).anchoredPosition = Vector3.zero;
                particle.SetActive(true);

                itemIcon.gameObject.SetActive(true);

                AudioManager.Instance.PlaySe("se_503");
            }

            // アイテムアイコンをスケールインで表示する
            yield return rectTransform.Anim()
                .ScaleIn(5 * Vector2.one, 0.2f, easing: CurveUtil.Easing.CubicEaseInOut)
                .ToYieldInstruction(token);

            if (token.IsCancellationRequested && particle != null)
            {
                // キャンセルされていたらパーティクルは削除する
                GameObject.Destroy(particle);
            }

            // The icon is shown again here, so after a cancel it still ends up visible.
            itemIcon.gameObject.SetActive(true);

            // 12個以上の場合は6個ごとにスクロールさせる
            if (!token.IsCancellationRequested && index + 1 >= 12 && (index + 1) % 6 == 0)
            {
                // Fires for the 12th, 18th, 24th and later icons (index 11, 17, 23 and so on).
                // Position (0,0) moves the scroll view to its bottom-left corner, then the
                // coroutine waits one frame.
                resultScroll.normalizedPosition = new Vector2(0, 0);
                yield return null;
            }
        }

        /// <summary>
        /// 表示情報を設定する.
        /// </summary>
        /// <param name="squadInfo">表示する隊情報</param>
        public void SetDisplayInfo(ExpeditionSquadEntity squadInfo, ExpeditionResultEntity resultInfo, ExpeditionPointRewardEntity pointRewardInfo, float pointRewardRate, IDeployerComponent deployer)
        {
            qesutName.text = squadInfo.ExpeditionAreaSpotName;
            acquisitionPoint.text = squadInfo.AddExpeditionPoint.ToString();
            // The gauge rate after this expedition, read from the service. pointRewardRate is the
            // rate before it.
            var afterRate = ExpeditionService.Instance.GetPreExPeditionInfo().ProgressRate;

            // Must run before the coroutines are built, because they read pointRewardList and
            // gaugeFullCount.
            SetPointRewardInfo(pointRewardInfo, squadInfo.AddExpeditionPoint);

            // The icon starts with the reward that was the next target before the points were
            // added.
            iconItemInfo = ItemService.Instance.GetMasterItem(pointRewardInfo.ItemType, pointRewardInfo.SubID, pointRewardInfo.Quantity);
            var itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(pointRewardIcon, iconItemInfo, buttonEnabled: false, rarityVisible: true);
            itemIcon.ShowItemQuantity(true);

            resultSlider.value = pointRewardRate;

            // FromCoroutine is cold, so neither coroutine starts until WhenAll below subscribes to
            // them.
            IObservable<Unit> drowsySlider = Observable.FromCoroutine(_ => SliderResult(squadInfo, afterRate, pointRewardRate, resultInfo.SuccessType, pointRewardInfo));
            IObservable<Unit> observeResultIconList = Observable.FromCoroutine(_ => ShowItemSuccessive(resultInfo.ResultItem));

            // Only acts while the animation runs. It cancels the token and then jumps to the final
            // state.
            frame.OnClick(async __ =>
            {
                if (isAnimating)
                {
                    tokenSource?.Cancel();
                    await ShowResult(afterRate);
                }
            });

            reExpeditionButton.OnClick(async __ =>
            {
                // The block flag is raised while the model calls run and cleared before the fade
                // out.
                SceneModel.View.NonAnimationBlock = true;

                // 再出撃ボタンを押せないようにしておく
                reExpeditionButton.interactable = false;

                // 今回出撃したクエスト情報を取得する
                var expeditionModel = SceneModel.FindModel<ExpeditionModel>();
                var exPeditionQuestBook = ExpeditionService.Instance.GetMapQuestInfo(squadInfo.ExpeditionAreaSpotId);
                // A null LimitCount is treated as having no limit. Otherwise a run is allowed only
                // while the remaining count is above zero.
                if (exPeditionQuestBook.RemainingCount > 0 || exPeditionQuestBook.LimitCount == null)
                {
                    // Reopens unit selection with the same squad number, meal and unit ids as this
                    // expedition.
                    var param = new ExpeditionUnitSelectDialog.ShowParameter(ExpeditionService.Instance.GetExpeditionQuestInfo(squadInfo.ExpeditionAreaSpotId), resultInfo.ExpeditionSquadNum, resultInfo.mealID, resultInfo.mealQuantity, squadInfo.ExpeditionPlayerUnitIds, true);
                    await expeditionModel.DeployExpeditionUnitSelectPanel(param, deployer);
                }
                else
                {
                    // When no runs are left, shows the limit message instead, using server time
                    // and the quest's reset type.
                    expeditionModel.ShowLimitMessageDialog(SceneModel, TimeService.Instance.NowOnServer, exPeditionQuestBook.ResetType).Invoke();
                }

                SceneModel.View.NonAnimationBlock = false;

                // The dialog fades out in both branches, and the button stays non-interactable.
                await _parentDialog.FadeOutAsync();
            });

            // ゲージアニメーションの完了を待つ
            Observable.WhenAll(new IObservable<Unit>[] { drowsySlider, observeResultIconList }).Do(async _ =>
            {
                // SliderResult never clears isAnimating, so after a normal finish the flag is
                // still true and ShowResult runs here. If a frame click has already run
                // ShowResult, the flag is false and nothing repeats.
                if (isAnimating)
                {
                    // ゲーム報酬表示時にアニメーションしていたら即座に終了させる
                    await ShowResult(afterRate);
                }
            })
              .ToYieldInstruction(tokenSource.Token)
              .AddTo(this);
        }

        private async Task ShowResult(float afterRate)
        {
            // Clearing the flag first makes the loops in SliderResult and GaugeCoroutine stop at
            // their next check.
            isAnimating = false;

            resultSlider.value = afterRate;
            // Hiding the frame stops further clicks from calling ShowResult again.
            frame.gameObject.SetActive(false);

            // If no reward was earned, the gauge is set but no dialog opens.
            if (pointRewardList.Count == 0)
            {
                return;
            }

            if (pointRewardIcon.childCount > 0)
            {
                // The entry after the last earned reward is the next target. The icon is replaced
                // only if its type or id differs from the one shown, for example when a skip
                // stopped the gauge loop before the icon was updated.
                var nextEntity = ExpeditionService.Instance.GetReweardInfo(pointRewardList[pointRewardList.Count - 1].NextRewardID);
                if (iconItemInfo.ItemType != nextEntity.ItemType || iconItemInfo.Id != nextEntity.SubID)
                {
                    pointRewardIcon.DestroyChildren();
                    BaseItemEntity nextRewardItemInfo = ItemService.Instance.GetMasterItem(nextEntity.ItemType, nextEntity.SubID, nextEntity.Quantity);
                    var itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(pointRewardIcon, nextRewardItemInfo, buttonEnabled: false, rarityVisible: true);
                }
            }


            // The dialog is deployed once and reused. The list is non-empty at this point.
            if (_pointRewardDialog == null && pointRewardList.Count > 0)
            {
                _pointRewardDialog = await DialogComponentBase<ExpeditionPointRewardDialog.ShowParameter>.DeployAsDialog<ExpeditionPointRewardDialog>(pointRewardDialogPrefab, this);
            }

            // Shows every earned reward at once. The parameter copies the list.
            _pointRewardDialog.Show(new ExpeditionPointRewardDialog.ShowParameter(pointRewardList));
        }

        private IEnumerator SliderResult(ExpeditionSquadEntity entity, float afterRate, float beforeRate, ExpeditionSuccessType successType, ExpeditionPointRewardEntity pointRewardInfo)
        {
            // アニメーション表示完了を検知するフラグ
            float toRate = 1.0f;
            // Set before the first wait, so a frame click during the intro also counts as
            // mid-animation.
            isAnimating = true;

            var displayRewardList = new List<ExpeditionPointRewardEntity>(pointRewardList);

            // 報酬アイテムの情報を更新する
            if (displayRewardList.Count > 1)
            {
                // Both branches drop the first earned entry and add the entry after the last one.
                // For example, earned [A, B] becomes [B, C], where C follows B, so
                // displayRewardList[i] is the new target after fill i.
                displayRewardList.Remove(displayRewardList[0]);
                displayRewardList.Add(ExpeditionService.Instance.GetReweardInfo(displayRewardList[displayRewardList.Count - 1].NextRewardID));
            }
            else if (displayRewardList.Count == 1)
            {
                // The next id is read before the removal, because the one-element list is empty
                // afterwards.
                var newEntity = ExpeditionService.Instance.GetReweardInfo(displayRewardList[0].NextRewardID);
                displayRewardList.Remove(displayRewardList[0]);
                displayRewardList.Add(newEntity);
            }


            yield return TimeNode.UI.Wait(0.5f, tokenSource.Token);

            // Only one of the three tier objects is shown. Any other success type shows none, but
            // the effect still plays.
            switch (successType)
            {
                case ExpeditionSuccessType.Success:
                    successGameObject.gameObject.SetActive(true);
                    break;
                case ExpeditionSuccessType.GreatSuccess:
                    greatSuccessGameObject.gameObject.SetActive(true);
                    break;
                case ExpeditionSuccessType.SuperSuccess:
                    superSuccessGameObject.gameObject.SetActive(true);
                    break;
            }

            successEffect.gameObject.SetActive(true);
            yield return TimeNode.UI.Wait(1.2f, tokenSource.Token);

            // Runs gaugeFullCount + 1 segments. The first starts at beforeRate and later ones at
            // 0; each goes to full except the last, which ends at afterRate. For example, two
            // fills with before 0.4 and after 0.3 give 0.4→1, 0→1, 0→0.3, while no fills give a
            // single segment 0.4→0.3.
            for (int i = 0; i <= gaugeFullCount; i++)
            {
                if (!isAnimating)
                {
                    // アニメーション完了者の場合はスキップ
                    break;
                }

                if (i >= 1)
                {
                    beforeRate = 0f;
                }

                if (i == gaugeFullCount)
                {
                    toRate = afterRate;
                }

                yield return GaugeCoroutine(beforeRate, toRate);

                if (!isAnimating)
                {
                    // アニメーション完了者の場合はスキップ
                    break;
                }

                // Lerp at 1 returns toRate, which snaps the slider to the end of the segment.
                resultSlider.value = Mathf.Lerp(beforeRate, toRate, 1.0f);

                // ポイント報酬を更新する
                if (displayRewardList.Count > 0 && i < displayRewardList.Count)
                {
                    // After fill i the icon shows displayRewardList[i]. On the last segment, i
                    // equals the list count, so the icon stays as it is.
                    BaseItemEntity itemEntity = ItemService.Instance.GetMasterItem(displayRewardList[i].ItemType, displayRewardList[i].SubID, displayRewardList[i].Quantity);
                    if (pointRewardIcon.childCount > 0)
                    {
                        pointRewardIcon.DestroyChildren();
                    }
                    var itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(pointRewardIcon, itemEntity, buttonEnabled: false, rarityVisible: true);
                    itemIcon.ShowItemQuantity(true);
                    // Keeps the shown item so that ShowResult can compare against it.
                    iconItemInfo = itemIcon.ItemEntity;
                }

            }
        }

        /// <summary>
        /// Walks the reward chain, taking each requirement out of the gained points, and adds every
        /// reward reached to pointRewardList. For example, with requirements 100, 150 and 200 and
        /// 300 points: 300→200 adds the first, 200→50 adds the second, and 50 &lt; 200 stops, so
        /// the count is 2 and the remaining text is 150.
        /// </summary>
        private void SetPointRewardInfo(ExpeditionPointRewardEntity entity, long expeditionPoint)
        {
            var nextRewardId = entity.NextRewardID;
            var rewardId = entity.ID;
            var isNext = false;
            var requirePoint = entity.RequiredPoint;
            ExpeditionPointRewardEntity nextEntity;
            ExpeditionPointRewardEntity rewardEntity;

            while (true)
            {
                // Both entries are looked up on every pass. On the first pass rewardEntity is the
                // entry for the passed ID, and later it is the entry reached.
                nextEntity = ExpeditionService.Instance.GetReweardInfo(nextRewardId);
                rewardEntity = ExpeditionService.Instance.GetReweardInfo(rewardId);

                // Stops when the points left cannot cover the current requirement, including on
                // the first pass, which leaves the list empty.
                if (expeditionPoint < requirePoint)
                {
                    break;
                }

                if (!isNext)
                {
                    // The first pass charges the passed entry's own requirement and adds the
                    // passed entity itself.
                    expeditionPoint = expeditionPoint - entity.RequiredPoint;
                    pointRewardList.Add(entity);
                }
                else
                {
                    expeditionPoint = expeditionPoint - requirePoint;
                    pointRewardList.Add(rewardEntity);
                }

                gaugeFullCount++;
                // Moves one step along the chain. The following pass checks the reward reached
                // through NextRewardID.
                nextRewardId = nextEntity.NextRewardID;
                rewardId = nextEntity.ID;
                requirePoint = nextEntity.RequiredPoint;
                isNext = true;
            }

            if (isNext)
            {
                // The rewardEntity of the final pass is the unmet target, so this is the number of
                // points still needed for it.
                remainingPoint.text = (rewardEntity.RequiredPoint - expeditionPoint).ToString();
            }
            else
            {
                remainingPoint.text = (requirePoint - expeditionPoint).ToString();
            }

        }

        /// <summary>
        /// t runs from fromRate upward by the UI delta each frame until it passes 1, so the gauge
        /// moves one unit per second. Each segment lasts about 1 - fromRate seconds whatever toRate
        /// is. For example, 0→0.3 moves the slider to about 0.3 and then idles about 0.7 s more.
        /// </summary>
        private IEnumerator GaugeCoroutine(float fromRate, float toRate)
        {
            var t = 1.0f * fromRate;

            while (t <= 1f)
            {
                // Exits at once when ShowResult has cleared the flag or the token has been
                // cancelled.
                if (!isAnimating || tokenSource.IsCancellationRequested)
                {
                    break;
                }

                var newRate = t * 1.0f;

                // The slider follows t only while t is inside the segment's range.
                if (fromRate <= newRate && toRate >= newRate)
                {
                    resultSlider.value = newRate;
                }

                yield return null;
                t += TimeNode.UI.Delta;
            }
        }
    }
}
