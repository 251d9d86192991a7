/*
 * Drives one expedition squad slot, which shows as locked, empty or out on an expedition.
 * SetSquadInfoAsync binds the buttons and picks the state. For an active squad,
 * SetDisplayInfoAsync loads the background and the SD skeletons, then subscribes a per-frame
 * update. That update counts down the remaining time, prices the gem shortcut, refreshes the text
 * and bar, and triggers idle and side-walk animations. Cancel, shorten and result buttons call
 * ExpeditionService and then ResetInfo returns the slot to the empty state. The timers,
 * isComplete, isWalkAnimetion and resultItemInfo are shared between the frame update and the
 * button handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using UniRx;
using Spine.Unity;
using Gemini.Expedition;
using Gemini.Resource;
using UniRx.Triggers;
using Gemini.UI.Anim;

namespace Gemini
{
	/// <summary>
	/// Skeleton slots are addressed by index: 0 is the centre unit, and 1 and 2 are the side units
	/// that walk across. Each main skeleton can have a sub skeleton at the same index for two-unit
	/// pairs.
	/// </summary>
	public class ExpeditionSquadObject : MonoBehaviour
	{
		/// <summary>
		/// 未選択
		/// </summary>
		[SerializeField]
		private GameObject NotSortie = default;

		/// <summary>
		/// 遠征中
		/// </summary>
		[SerializeField]
		private GameObject InSortie = default;

		/// <summary>
		/// 未選択
		/// </summary>
		[SerializeField]
		private Image unSelectSquad = default;

		/// <summary>
		/// 拡張部隊
		/// </summary>
		[SerializeField]
		private Image NotReleaseSquad = default;

		/// <summary>
		/// 部隊拡張ボタン
		/// </summary>
		[SerializeField]
		private Button IncrementSquad = default;

		/// <summary>
		/// 遠征画面遷移ボタン
		/// </summary>
		[SerializeField]
		private Button transitionMapButton = default;

		/// <summary>
		/// Spine背景画像
		/// </summary>
		[SerializeField]
		private Image spineBackgroundImage = default;

		/// <summary>
		/// SD立ち絵リスト
		/// </summary>
		[SerializeField]
		private List<SkeletonGraphic> skeletonGraphicsList = default;

		/// <summary>
		/// SD立ち絵（サブ）リスト
		/// </summary>
		[SerializeField]
		private List<SkeletonGraphic> skeletonSubGraphicsList = default;

		/// <summary>
		/// アニメーションする動作名
		/// </summary>
		private string[] animName = new string[]
		{
                // 歩く（静か）
                "walk_quiet",
                // 走る
                "dash",
                // 走る（静か）
                "dash_quiet",
            };

		/// <summary>
		/// SD立ち絵のデフォルトの設置位置
		/// </summary>
		private Vector3[] skeletonDefaultGraphicsStartPos = new Vector3[]
		{
                new Vector3(20, - 48, 0),
                new Vector3(66, - 0.5f, 0),
                new Vector3(-66, 0.5f, 0),
            };

		/// <summary>
		/// 歩行時のSDスタートポジション
		/// </summary>
		private Vector3[] skeletonGraphicsStartPos = new Vector3[3];

		/// <summary>
		/// 歩行時のSDスタートポジション
		/// </summary>
		private Vector3[] skeletonSubGraphicsStartPos = new Vector3[3];

		/// <summary>
		/// 中央のSDのスケール
		/// </summary>
		private Vector3 centerSpineScale = new Vector3(0.25f, 0.25f, 0.25f);
		/// <summary>
		/// 前のSDの大きさ
		/// </summary>
		private Vector3 frontSpineScale = new Vector3(0.22f, 0.22f, 0.22f);
		/// <summary>
		/// 後ろのSDの大きさ
		/// </summary>
		private Vector3 backSpineScale = new Vector3(-0.27f, 0.27f, 0.27f);

		/// <summary>
		/// Filled in SetSquadInfoAsync in the order centre, front, back so that entry i scales
		/// skeleton slot i; the negative x in backSpineScale mirrors that unit horizontally.
		/// </summary>
		private List<Vector3> skeletonGraphicsScale = new List<Vector3>();

		// 頻繁に呼ばれるため、アロケーションを避けるためにキャッシュ
		private float mainCanvasUnit = 100;

		/// <summary>
		/// SD立ち絵のオブジェクト生成場所
		/// </summary>
		private SkeletonAnimation anim;

		/// <summary>
		/// 何人目 テスト用
		/// </summary>
		private int animIndex = 0;

		/// <summary>
		/// 中央のSDアニメーション変更までの間隔
		/// </summary>
		private float centerAnimTime;

		/// <summary>
		/// サイドのSDアニメーション変更までの間隔
		/// </summary>
		private float sideAnimTime;

		/// <summary>
		/// The hh component only covers 0–23 hours, so GetRemainingTimeText formats spans of a day
		/// or more by hand instead.
		/// </summary>
		private readonly string timeSpanFormat = @"hh\:mm\:ss";

		/// <summary>
		/// 歩く動作中かどうか
		/// </summary>
		private bool isWalkAnimetion = false;

		/// <summary>
		/// 二人一組の元のポジション
		/// </summary>
		private Dictionary<int, TwoForOneOriginPosition> twoForOneOriginalPosition;

		/// <summary>
		/// Keeps the transforms of a pair's two loaded asset objects, keyed by slot index, so
		/// PlayMainAnimation can re-apply the pair's layout when the squad returns.
		/// </summary>
		private class TwoForOneOriginPosition
		{
			public Transform MainTransform { get; }
			public Transform SubTransform { get; }

			public TwoForOneOriginPosition(Transform mainTransform, Transform subTransform)
			{
				MainTransform = mainTransform;
				SubTransform = subTransform;
			}
		}

		/// <summary>
		///     遠征報酬情報
		/// </summary>
		private ExpeditionPointRewardEntity PointRewardInfo => ExpeditionService.Instance.CurrentRewardInfo();

		/// <summary>
		/// Deployed into _reslutDialog on the first result press and reused after that.
		/// </summary>
		[SerializeField]
		private ExpeditionResultDialog reslutDialogPrefab = default;

		private ExpeditionResultDialog _reslutDialog;
		/// <summary>
		/// 中止ボタン
		/// </summary>
		[SerializeField]
		private Button cancelButton = default;

		/// <summary>
		/// 短縮ボタン
		/// </summary>
		[SerializeField]
		private Button completeButton = default;

		/// <summary>
		/// 結果表示ボタン
		/// </summary>
		[SerializeField]
		private Button resultButton = default;

		/// <summary>
		/// 取得した報酬情報
		/// </summary>
		private ExpeditionResultEntity resultItemInfo = null;

		/// <summary>
		/// Snapshot of the squad taken before the result request, so the dialog can still show the
		/// returning squad after the server has moved on.
		/// </summary>
		private ExpeditionSquadEntity tempSaveSquadInfo = null;

		/// <summary>
		/// Recomputed every frame as the ceiling of the remaining minutes, e.g. 90 s left is 1.5
		/// min, so 2 gems; BindCompleteButton reads it for its check and message.
		/// </summary>
		private int requidGem = 0;

		/// <summary>
		/// 軍の残り時間(時間)
		/// </summary>
		[SerializeField]
		private Text remainingTime = default;

		/// <summary>
		/// 軍の残り時間ゲージ
		/// </summary>
		[SerializeField]
		private Slider remainingTimeBar = default;

		/// <summary>
		/// クエスト名
		/// </summary>
		[SerializeField]
		private Text questName = default;

		/// <summary>
		/// タイムバー画像
		/// </summary>
		[SerializeField]
		private Image timeBarImage = default;
		/// <summary>
		/// コンプリートバー画像
		/// </summary>
		[SerializeField]
		private Image completeBarImage = default;

		/// <summary>
		/// Local countdown seeded from the server's RemainingTime and reduced by unscaled frame
		/// time, so it keeps running while timeScale is changed.
		/// </summary>
		private TimeSpan remingTime;

		/// <summary>
		/// Per-frame update subscription; it is disposed before a new one is made and on cancel or
		/// result, so the countdown never runs twice.
		/// </summary>
		private IDisposable currentTimeDisplay = null;

		/// <summary>
		/// 移動ボタンのDisposaple
		/// </summary>
		private IDisposable moveDisposaple;

		/// <summary>
		/// SceneModel
		/// </summary>
		private SceneModel sceneModel;

		/// <summary>
		/// Once set, the frame update stops rewriting the time text and PlayMainAnimation switches
		/// to its return branch.
		/// </summary>
		private bool isComplete;

		#region 部隊情報の設定

		/// <summary>
		/// 部隊情報の設定
		/// </summary>
		/// <param name="squadNumber">部隊番号 1～4</param>
		/// <param name="isSquad">部隊があるかどうか</param>
		public IEnumerator SetSquadInfoAsync(int squadNumber, bool isSquad,SceneModel model, IDeployerComponent parent)
		{
			// The buttons are bound before the state checks, so every slot gets its handlers
			// whatever state it ends up in.
			sceneModel = model;

			var squadInfo = ExpeditionService.Instance.GetExpeditionSquad(squadNumber);

			var squadNum = ExpeditionService.Instance.GetExpeditionSquadNum();

			// These three entries line up with the up-to-three skeleton slots; the loop below
			// indexes both skeleton lists and this list with the same i.
			skeletonGraphicsScale.Add(centerSpineScale);
			skeletonGraphicsScale.Add(frontSpineScale);
			skeletonGraphicsScale.Add(backSpineScale);

			// 一旦表示を元に戻す
			for (int i = 0; i < skeletonGraphicsList.Count; i++)
			{
				skeletonGraphicsList[i].transform.localScale = skeletonGraphicsScale[i];
				skeletonSubGraphicsList[i].transform.localScale = skeletonGraphicsScale[i];
			}

			BindTransitionMapButton(squadNumber);
			BindCancelButton(squadNumber);
			BindCompleteButton(squadNumber);
			BindResultButton(squadNumber, parent);

			// 未解放エリア
			if (squadNum < squadNumber)
			{
				// Locked branch: taken when squadNumber is above the number of available slots,
				// e.g. slot 3 with squadNum 2.
				NotSortie.SetActive(true);
				NotReleaseSquad.gameObject.SetActive(true);
				IncrementSquad.gameObject.SetActive(true);

				// 表示部隊拡張
				IncrementSquad.OnClick(async _ =>
				{
					// The expand button only shows a message that the slot cannot be expanded yet.
					await sceneModel.View.ShowMessageDialogAsync("遠征スロットの拡張", "このスロットを拡張することは出来ません。\n※今後のアップデートをお待ちください");
				});
				yield break;
			}

			// 未出撃
			if (!isSquad)
			{
				// Empty branch: only the prompt and the button that opens area selection are
				// shown.
				NotSortie.SetActive(true);
				unSelectSquad.gameObject.SetActive(true);
				transitionMapButton.gameObject.SetActive(true);
				yield break;
			}

			// 出撃中
			InSortie.SetActive(true);

			// In-progress branch: InSortie is shown and the rest of the setup waits for assets to
			// load.
			yield return SetDisplayInfoAsync(squadNumber, squadInfo);
		}

		#endregion

		#region 部隊情報の表示

		/// <summary>
		/// 部隊情報の設定
		/// </summary>
		public IEnumerator SetDisplayInfoAsync(int squadNumber, ExpeditionSquadEntity squadInfo)
		{
			// Order matters: the background and skeletons load first, because the frame update
			// needs anim and the skeleton data to animate anything.
			remingTime = squadInfo.RemainingTime;
			questName.text = squadInfo.ExpeditionAreaSpotName;

			var SquadDisplayBg = ExpeditionService.Instance.GetSquadDisplayBg(squadInfo.ExpeditionAreaSpotId);
			var prefab = BackgroundImageSetting.CreateInstance("Expedition/EmoteMiniBackground/" + SquadDisplayBg);

			// 背景画像の設定
			yield return prefab.LoadOnCoroutine();
			spineBackgroundImage.sprite = prefab.GetCachedSprite();

			// 部隊情報の設定
			yield return LoadSD(squadInfo);

			// Dropping the old subscription keeps ReSotrie from stacking a second countdown on the
			// same slot.
			currentTimeDisplay?.Dispose();
			currentTimeDisplay = this.UpdateAsObservable().Subscribe(async _ =>
			{
				remingTime -= TimeSpan.FromSeconds(UnityEngine.Time.unscaledDeltaTime);
				centerAnimTime += UnityEngine.Time.unscaledDeltaTime;
				sideAnimTime += UnityEngine.Time.unscaledDeltaTime;
				requidGem = (int)Math.Ceiling(remingTime.TotalMinutes);
				// GetRemainingTimeText toggles buttons and bars when time runs out, so once
				// complete it is no longer called each frame.
				if (!isComplete)
				{
					remainingTime.text = GetRemainingTimeText(remingTime, squadInfo);
				}
				PlayMainAnimation();
				// Side walks only run for squads with more than one unit. The player-unit count
				// decides whether slot 1 alone or slots 1 and 2 can walk.
				if (squadInfo.ExpeditionUnitIds.Count > 1)
					await StartCoroutine(PlaySideAnimation(squadInfo.ExpeditionPlayerUnitIds.Count));
			}).AddTo(this);
		}

		/// <summary>
		/// Switches an empty slot straight to the in-progress display for a newly sent squad,
		/// reusing the normal display setup.
		/// </summary>
		public async Task ReSotrie(int squadNumber, ExpeditionSquadEntity squadInfo)
		{
			NotSortie.SetActive(false);
			InSortie.SetActive(true);

			await SetDisplayInfoAsync(squadNumber, squadInfo);
		}

		/// <summary>
		///  残り時間の文字列を取得します
		/// </summary>
		/// <param name="remainSeconds"></param>
		/// <param name="entity">部隊情報</param>
		/// <returns></returns>
		string GetRemainingTimeText(TimeSpan remainSeconds, ExpeditionSquadEntity entity)
		{
			// Completion branch, reached at zero time or when the server marks the squad as
			// shortened. It swaps to the result button and the complete bar, and zeroes both
			// animation timers so the return animations start from a fresh count.
			if (remainSeconds <= TimeSpan.Zero || entity.IsShortening)
			{
				resultButton.gameObject.SetActive(true);
				cancelButton.gameObject.SetActive(false);
				completeButton.gameObject.SetActive(false);
				timeBarImage.gameObject.SetActive(false);
				completeBarImage.gameObject.SetActive(true);

				isComplete = true;
				sideAnimTime = 0;
				centerAnimTime = 0;
				return "ユニットが遠征から帰還しました";
			}

			// Fill is the elapsed fraction, e.g. RequiredTime 3600 with 900 s left gives 1 - 0.25
			// = 0.75.
			remainingTimeBar.value = 1 -(float)(remainSeconds.TotalSeconds / entity.RequiredTime);
			if (remainSeconds.TotalDays >= 1)
			{
				// Days are folded into the hour count, e.g. 1 day 2 h 5 min 3 s prints as
				// 26:05:03.
				int hours = 24 * remainSeconds.Days + remainSeconds.Hours;
				string time = string.Format("{0}:{1}:{2}", hours, remainSeconds.Minutes.ToString("00"), remainSeconds.Seconds.ToString("00"));
				return "残り時間  " + time;
			}

			return "残り時間  " + remainSeconds.ToString(timeSpanFormat);
		}
		#endregion

		/// <summary>
		/// 遷移先をセットする
		/// </summary>
		/// <param name="squadNumber">部隊番号</param>
		void BindTransitionMapButton(int squadNumber)
		{
			// Opens area selection and records which slot the chosen expedition should be sent
			// from.
			transitionMapButton.OnClick(_ =>
			{
				var model = sceneModel.FindModel<ExpeditionModel>();
				model.ShowSelectArea();
				model.SelectSquadNum = squadNumber;
			});
		}

		/// <summary>
		/// On confirm, the server cancel is awaited first; if it throws, the countdown keeps
		/// running and the slot is not reset.
		/// </summary>
		private void BindCancelButton(int squadNumber)
		{
			cancelButton.gameObject.SetActive(true);

			cancelButton.OnClick(_ =>
			{
				string message = "出撃中の遠征クエストを中止し、ユニットを帰還させます。" +
				"\nよろしいですか？\n※出撃時に消費した素材は返却されます" +
				" \n※報酬は獲得できません";

				sceneModel.View.ShowConfirmDialog("中止", message, async () =>
				{
					await ExpeditionService.Instance.ExpeditionCancel(squadNumber);
					currentTimeDisplay?.Dispose();
					ResetInfo(squadNumber);
					// ホーム情報が更新されるので、親から再描画をさせる
					sceneModel.FindModel<HomeModel>().RefreshParameter();
				}, () => { });
			});
		}

		private void BindCompleteButton(int squadNumber)
		{
			completeButton.gameObject.SetActive(true);

			completeButton.OnClick(_ =>
			{
				try
				{
					// Shortening is only offered while no result has been fetched for this slot.
					if (resultItemInfo == null)
					{
						// 必須ジェム数チェック
						if (requidGem > GeServerAgent.ServerProvider.Model.Home.GetCachedHomeStatusParameter().Gems)
						{
							sceneModel.View.ShowMessageDialog("確認", "所持している冥界石の数では\n短縮を行う事が出来ません。");
						}
						else
						{
							var message = "出撃中の遠征クエストを冥霊石を使って短縮させますか？" +
							$"\n消費する冥霊石{requidGem}個";

							sceneModel.View.ShowConfirmDialog("短縮", message, async () =>
							{
								// The block is released in finally even if the request fails; the
								// UI changes after it then do not run.
								sceneModel.View.NonAnimationBlock = true;
								try
								{
									await ExpeditionService.Instance.ExpeditionShortening(squadNumber);
								}
								finally
								{
									sceneModel.View.NonAnimationBlock = false;
								}
								cancelButton.gameObject.SetActive(false);
								completeButton.gameObject.SetActive(false);
								resultButton.gameObject.SetActive(true);
								// Zero time together with isComplete stops the countdown text from
								// being rewritten by the frame update.
								remingTime = TimeSpan.Zero;
								timeBarImage.gameObject.SetActive(false);
								completeBarImage.gameObject.SetActive(true);
								remainingTime.text = "ユニットが遠征から帰還しました";
								sceneModel.View.NonAnimationBlock = false;
								isComplete = true;
								sideAnimTime = 0;
							}, () => { });
						}
					}

				}
				catch (Exception exception)
				{
					ExceptionHandler.Instance.Handle(exception);
				}
			});
		}

		/// <summary>
		///     結果ボタンをバインドする
		/// </summary>
		public void BindResultButton(int squadNumber, IDeployerComponent parent)
		{
			// When PointRewardInfo is null, no dialog is shown and the slot is only reset.
			resultButton.OnClick(async _ =>
			{
				//各報酬結果から表示する前の総数表示
				if (PointRewardInfo != null)
				{
					sceneModel.View.NonAnimationBlock = true;
					// Point totals and progress are captured before the result request so the
					// dialog can show values from before the rewards.
					var prevTotalPoint = PointRewardInfo;
					var preProgress = ExpeditionService.Instance.GetPreExPeditionInfo().ProgressRate;

					if (resultItemInfo == null)
					{
						// 遠征帰還した部隊情報を取得
						tempSaveSquadInfo = ExpeditionService.Instance.GetExpeditionSquad(squadNumber);

						// 本サーバーに遠征結果情報をリクエスト
						try
						{
							// Only requested when resultItemInfo is null, so a result already
							// fetched is not requested again.
							resultItemInfo = await ExpeditionService.Instance.ExpeditionResult(squadNumber);
							sceneModel.FindModel<HomeModel>().RefreshParameter();
						}
						catch (Exception exception)
						{
							ExceptionHandler.Instance.Handle(exception);
						}
					}

					// ダイアログの初期化
					if (_reslutDialog == null)
						_reslutDialog = await DialogComponentBase<ExpeditionResultDialog.ShowParameter>.DeployAsDialog(reslutDialogPrefab, parent);

					_reslutDialog.Show(new ExpeditionResultDialog.ShowParameter(
						tempSaveSquadInfo,
						resultItemInfo,
						prevTotalPoint,
						preProgress,
						parent));
					// 遠征が終わったのでリセット
					resultItemInfo = null;

					// 遅延フレーム後にブロックを解除する
					Observable
						.ReturnUnit()
						.DelayFrame(2)
						.Subscribe(__ => sceneModel.View.NonAnimationBlock = false)
						.AddTo(_reslutDialog);
				}

				// Runs on both branches, so the slot always returns to the empty state after a
				// result press.
				currentTimeDisplay?.Dispose();
				ResetInfo(squadNumber);
			});
		}

		/// <summary>
		/// 表示情報のリセット
		/// </summary>
		/// <param name="squadNumber"></param>
		private void ResetInfo(int squadNumber)
		{
			// ボタンの表示を戻す
			cancelButton.gameObject.SetActive(true);
			// Puts the buttons back to their in-progress layout, ready for the next expedition
			// from this slot.
			completeButton.gameObject.SetActive(true);
			resultButton.gameObject.SetActive(false);

			// オブジェクトの表示切り替え
			NotSortie.SetActive(true);
			unSelectSquad.gameObject.SetActive(true);
			NotReleaseSquad.gameObject.SetActive(false);
			transitionMapButton.gameObject.SetActive(true);

			InSortie.SetActive(false);

			timeBarImage.gameObject.SetActive(true);
			completeBarImage.gameObject.SetActive(false);

			// 残り時間を無効に出来る時間で更新する
			remingTime = TimeSpan.MaxValue;
			// Clearing the text and isComplete lets the next expedition's display start from
			// scratch.
			remainingTime.text = null;
			isComplete = false;

			// クエスト名を更新する
			questName.text = null;

			sideAnimTime = 0;

			// Must be cleared because SetUnitsSd uses Dictionary.Add, which throws on an index
			// that is already present.
			twoForOneOriginalPosition?.Clear();

			for (int i = 0; i < skeletonGraphicsList.Count; i++)
			{
				// Every slot is reset, main and sub, including ones that never held a unit.
				ResetSkeleton(skeletonGraphicsList[i],i);
				ResetSkeleton(skeletonSubGraphicsList[i],i);
			}
		}

		private void ResetSkeleton(SkeletonGraphic skeleton,int index)
		{
			// A null data asset makes ApplyActionToSkeleton skip this skeleton and marks the slot
			// as empty for the side and return checks.
			skeleton.skeletonDataAsset = null;
			skeleton.Clear();
			skeleton.gameObject.SetActive(false);
			skeleton.gameObject.transform.localPosition = skeletonDefaultGraphicsStartPos[index];
		}

		#region 出発する際、帰ってくる際のキャラクターの動き
		/// <summary>
		/// SD画像の作成 メイン
		/// </summary>
		private IEnumerator LoadSD(ExpeditionSquadEntity entity)
		{
			// Input is blocked while units load one after another; unit i goes into skeleton slot
			// i, so at most three units fit the position arrays.
			sceneModel.View.NonAnimationBlock = true;

			foreach (var u in entity.ExpeditionUnitIds.Select((v,i) => new { v, i }))
			{
				yield return SpineAnimationManager.Instance.LoadUnitAnimationsCoroutine(u.v, spineType: 0,
					assets =>
					{
						// Two-unit pairs fill both the main and sub skeletons; single units fill
						// only the main one.
						if (UnitService.Instance.IsTwoForOneUnit(u.v))
							SetUnitsSd(assets, u.i);
						else
							SetUnitSd(assets, u.i);

						// Start positions are recorded after placement so StopAnimation can put a
						// walker back where it began.
						this.skeletonGraphicsStartPos[u.i] = skeletonGraphicsList[u.i].transform.localPosition;
						this.skeletonSubGraphicsStartPos[u.i] = skeletonSubGraphicsList[u.i].transform.localPosition;
					});
			}

			sceneModel.View.NonAnimationBlock = false;
		}

		private void SetUnitsSd(GameObject[] assets, int index)
		{
			// A pair needs both assets and a main skeleton in this slot; otherwise the slot is
			// left untouched.
			if ((assets.Length < 2) || assets[0] == null || assets[1] == null || skeletonGraphicsList[index] == null)
			{
				return;
			}

            SetSd(assets[0], skeletonGraphicsList, index);
            SetSd(assets[1], skeletonSubGraphicsList, index);

            if (twoForOneOriginalPosition == null)
            {
                twoForOneOriginalPosition = new Dictionary<int, TwoForOneOriginPosition>()
                {
                    { index, new TwoForOneOriginPosition(assets[0].transform, assets[1].transform)}
                };
            }
            else
            {
                // Each slot index can be added only once until ResetInfo clears the dictionary.
                twoForOneOriginalPosition.Add(index, new TwoForOneOriginPosition(assets[0].transform, assets[1].transform));
            }

            // Pixels-per-unit from the main layer's CanvasScaler converts the asset objects' world
            // layout into canvas positions.
            mainCanvasUnit = GetComponentInParent<SceneView>().GetLayerCanvas(SceneView.Order.Main).GetComponent<CanvasScaler>().referencePixelsPerUnit;
            if (index == 0)
			{
				// The centre pair keeps its original layout; side pairs use the right-side layout,
				// and slot 2 passes a true flag.
				TwoForOneUnitUtility.ReflectOriginalPosition(assets[0].transform, assets[1].transform, skeletonGraphicsList[index], skeletonSubGraphicsList[index], mainCanvasUnit);
			}
			else
			{
				TwoForOneUnitUtility.ReflectRightUnitPosition(assets[0].transform, assets[1].transform, skeletonGraphicsList[index], skeletonSubGraphicsList[index], mainCanvasUnit, index == 2);
			}
		}

		private void SetUnitSd(GameObject[] assets, int index)
		{
			if ((assets.Length < 1) || assets[0] == null || skeletonGraphicsList[index] == null)
			{
				return;
			}

			SetSd(assets[0], skeletonGraphicsList, index);
		}

		private void SetSd(GameObject animation, List<SkeletonGraphic> skeletons, int index)
		{
			// anim ends up pointing at the last asset set; PlayMainAnimation only uses it to check
			// that something has loaded.
			anim = animation.GetComponent<SkeletonAnimation>();
			skeletons[index].skeletonDataAsset = anim.SkeletonDataAsset;
			skeletons[index].Initialize(true);

			var isMain = index == 0;
			// Only the centre unit starts visible, looping "working"; side units stay hidden in
			// "stand" until they walk.
			var animeName = isMain ? "working" : "stand";
			skeletons[index].gameObject.SetActive(isMain);

			skeletons[index].AnimationState.SetAnimation(0, animeName, true);
			// Update(0) and UpdateMesh apply the first pose at once instead of waiting for the
			// next frame.
			skeletons[index].Update(0f);
			skeletons[index].UpdateMesh();
		}

		/// <summary>
		/// 30～60秒に一回の待機アニメ(中央)
		/// </summary>
		private void PlayMainAnimation()
		{
			// Nothing plays until at least one unit has loaded.
			if (anim == null || skeletonGraphicsList == null)
				return;

			// The 30–60 s threshold is drawn again every frame, so the wait before an idle action
			// varies.
			var random = UnityEngine.Random.Range(30.0f, 60.0f);

			var tracks = skeletonGraphicsList[0].AnimationState.Tracks;

			// Returns while any track on the centre skeleton is still playing, so a one-shot
			// action finishes before the next choice.
			if (tracks != null && !tracks.All(t => t == null || t.IsComplete))
				return;

			// 遠征中
			if (!isComplete)
			{
				// Once centerAnimTime passes the threshold, a one-shot "feeling_up" or "item"
				// plays; otherwise "working" is set to loop again.
				if (random < centerAnimTime)
				{
					var randAnim = UnityEngine.Random.Range(0, 2) == 0 ? "feeling_up" : "item";

					ApplyActionToUnit(0, (skeleton) => skeleton.AnimationState.SetAnimation(0, randAnim, false));

					centerAnimTime = 0;
				}
				else
				{
					ApplyActionToUnit(0, (skeleton) => skeleton.AnimationState.SetAnimation(0, "working", true));
				}
			}
			// 帰還時
			else
			{
				// After return, every 5 s the centre cheers, and each side unit stops any walk,
				// snaps back into view and loops "item".
				if (centerAnimTime > 5f)
				{
					centerAnimTime = 0;

					for (int unitIndex = 0; unitIndex < skeletonGraphicsList.Count; unitIndex++)
					{
						if (unitIndex == 0)
						{
							ApplyActionToUnit(0, (skeleton) => skeleton.AnimationState.SetAnimation(0, "feeling_up", false));
						}
						else if (skeletonGraphicsList[unitIndex].SkeletonDataAsset != null)    // ユニットがいる場合
						{
							// 移動中なら、移動キャンセル
							moveDisposaple?.Dispose();
							StopCoroutine(PlaySideAnimation(unitIndex));

							// Snaps the unit to its parent's position, undoing any walk offset.
							ApplyActionToUnit(unitIndex, (skeleton) => skeleton.transform.position = skeletonGraphicsList[unitIndex].transform.parent.transform.position);
							// Pairs also get their original two-unit layout re-applied from the
							// stored transforms.
							if (skeletonSubGraphicsList[unitIndex].skeletonDataAsset != null)
							{
								TwoForOneUnitUtility.ReflectOriginalPosition(
									twoForOneOriginalPosition[unitIndex].MainTransform,
									twoForOneOriginalPosition[unitIndex].SubTransform,
									skeletonGraphicsList[unitIndex],
									skeletonSubGraphicsList[unitIndex],
									mainCanvasUnit
								);
							}
							ApplyActionToUnit(unitIndex, skeleton => skeleton.AnimationState.SetAnimation(0, "item", true));
							isWalkAnimetion = false;
						}

						// Units are shown only where a unit is loaded in that slot.
						ApplyActionToUnit(unitIndex, skeleton =>
							skeleton.gameObject.SetActive(skeletonGraphicsList[unitIndex].SkeletonDataAsset != null));
					}
				}
			}
		}

		/// <summary>
		/// Applies the action to both the main and sub skeleton in a slot; skeletons without data
		/// are skipped, so single units ignore the empty sub.
		/// </summary>
		private void ApplyActionToUnit(int index, Action<SkeletonGraphic> action)
		{
			ApplyActionToSkeleton(skeletonGraphicsList[index], action);
			ApplyActionToSkeleton(skeletonSubGraphicsList[index], action);
		}

		private void ApplyActionToSkeleton(SkeletonGraphic skeleton, Action<SkeletonGraphic> action)
		{
			if (skeleton.skeletonDataAsset == null)
				return;

			action?.Invoke(skeleton);
		}

		/// <summary>
		/// 30～60秒毎のサイドの移動アニメ(ランダム)
		/// </summary>
		private IEnumerator PlaySideAnimation(int unitNum)
		{
			// With two or fewer player units only slot 1 walks; otherwise Range(1, 3) picks slot 1
			// or 2.
			var randUnit = unitNum <= 2 ? 1 : UnityEngine.Random.Range(1, 3); // 1か2か

			// Walk distance is the parent's width. Slot 1 walks left with a negative distance and
			// slot 2 walks right.
			var moveDistance = this.transform.parent.GetComponent<RectTransform>().rect.width;
			moveDistance = randUnit == 1 ? moveDistance * -1 : moveDistance;

			int anime = UnityEngine.Random.Range(0, animName.Length);

			// A walk starts only when sideAnimTime passes a fresh 30–60 s roll, no walk is running
			// and the squad has not returned.
			if (UnityEngine.Random.Range(30.0f, 60.0f) < sideAnimTime && isWalkAnimetion == false && isComplete == false)
			{
				SetAnimation(randUnit, anime);

				// 移動時間
				var time = 8f;
				switch (animName[anime])
				{
					case "walk_quiet":
						time /= 1;
						break;
					case "dash_quiet":
						time /= 3;
						break;
					case "dash":
						time /= 4;
						break;
				}
				// Example: "dash" on slot 2 is 8/4 - 0.5 = 1.5 s; "walk_quiet" on slot 1 is 8 +
				// 0.5 = 8.5 s.
				time = randUnit == 1 ? 0.5f + time : -0.5f + time;

				// 1人の時
				if (skeletonSubGraphicsList[randUnit].skeletonDataAsset == null)
				{
					var move = GetUnitMoveAnimation(randUnit, moveDistance, time);

					// The yield instruction lets this coroutine wait for the move, and it can also
					// be disposed to stop the walk early.
					moveDisposaple = Observable.WhenAll(move).ToYieldInstruction();
				}
				// 2人1組の時
				else
				{
					var moves = GetUnitMoveAnimations(randUnit, moveDistance, time);

					moveDisposaple = Observable.WhenAll(moves).ToYieldInstruction();
				}

				isWalkAnimetion = true;

				// After the move the timer restarts, and the walker is hidden and put back at its
				// recorded start position.
				yield return moveDisposaple;

				sideAnimTime = 0;
				StopAnimation(randUnit, anime);
				isWalkAnimetion = false;
			}
			yield return null;
		}

		private void SetAnimation(int randUnit, int anime)
		{
			ApplyActionToUnit(randUnit, (skeleton) =>
			{
				SwitchActive(skeleton, true);
				skeleton.AnimationState.SetAnimation(0, animName[anime], true);
			});
		}

		private void StopAnimation(int randUnit, int anime)
		{
			ApplyActionToUnit(randUnit, (skeleton) =>
			{
				// Side units are only visible while walking, so they are hidden again here.
				SwitchActive(skeleton, false);
			});

			skeletonGraphicsList[randUnit].gameObject.transform.transform.localPosition = skeletonGraphicsStartPos[randUnit];
			skeletonSubGraphicsList[randUnit].gameObject.transform.transform.localPosition = skeletonSubGraphicsStartPos[randUnit];
		}

		private void SwitchActive(SkeletonGraphic skeleton, bool isActive)
		{
			skeleton.gameObject.SetActive(isActive);
		}

		private IObservable<Gemini.UI.Anim.UIAnimationExtensions.IAnimation> GetUnitMoveAnimation(int randUnit, float width, float time)
		{
			var point = skeletonGraphicsList[randUnit].transform.localPosition;

			// Moves horizontally by width from the current local position, keeping y.
			return (skeletonGraphicsList[randUnit].transform as RectTransform).Anim().MoveTo(new Vector2(point.x + width, point.y), time);
		}

		private IObservable<Gemini.UI.Anim.UIAnimationExtensions.IAnimation[]> GetUnitMoveAnimations(int randUnit, float defaultDistance, float defaultTime)
		{
			var graphicsPoint = skeletonGraphicsList[randUnit].transform.localPosition;
			var subGraphicsPoint = skeletonSubGraphicsList[randUnit].transform.localPosition;

			var subDistance = Math.Abs(defaultDistance);
			// A pair travels the extra gap between its two units, so the trailing one also crosses
			// the full width. The direction comes from the sign of defaultDistance.
			var distance = subDistance + Math.Abs(graphicsPoint.x - subGraphicsPoint.x);
			var signedDistance = defaultDistance <= 0 ? -1 * distance : distance;

			// Time scales with distance to keep the speed, e.g. width 400 and gap 60 give 460 px
			// in 1.15 times the base time.
			var time = (distance / subDistance) * defaultTime;

			var move = (skeletonGraphicsList[randUnit].transform as RectTransform).Anim().MoveTo(new Vector2(graphicsPoint.x + signedDistance, graphicsPoint.y), time);

			var subMove = (skeletonSubGraphicsList[randUnit].transform as RectTransform).Anim().MoveTo(new Vector2(subGraphicsPoint.x + signedDistance, subGraphicsPoint.y), time);

			return Observable.WhenAll(move, subMove);
		}
		#endregion
	}
}
