/*
 * Runs one shared timer-based cycle for every subscribed unit icon that shows ability parameters,
 * so they all fade in, wait, fade out, wait and switch data together. Each frame, Update advances
 * the state machine by the UI time delta and pushes the fade ratio or the new state to every live
 * subscriber. Null or destroyed subscribers are dropped after each pass. Update reads _sceneModel,
 * so it relies on Initialise having run once. After that, scene changes and layer-flag events
 * restart the cycle at Fadein with a zero timer, and scenes in the hide list hold it there.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Gemini.Config;
using UniRx;

namespace Gemini.Resource
{
	/// <summary>
	/// ユニットアイコンの表示時間を確保するためのマネージャークラス
	/// </summary>
	[Prefab("UnitAbilityFadeTimeManager", true)]
	public class UnitAbilityFadeTimeManager : SingletonMonoBehaviour<UnitAbilityFadeTimeManager>
	{
		/// <summary>アニメーションの状態管理</summary>
		public enum AnimationState
		{
			/// <summary>フェードインアニメーション中</summary>
			Fadein,
			/// <summary>フェードインアニメーション終了の待機時間中</summary>
			FadeinWait,
			/// <summary>フェードアウトアニメーション中</summary>
			Fadeout,
			/// <summary>フェードアウトアニメーション終了の待機時間中</summary>
			FadeoutWait,
			/// <summary>次のユニットのデータに切り替え</summary>
			Next,
		}

		/// <summary>ユニットアイコンの表示を抑止するシーンリスト</summary>
		private static List<SceneFlag> _hideAbilityIconSceneList = new List<SceneFlag>
		{
			SceneFlag.Home,
			SceneFlag.Gacha,
			SceneFlag.Fishing,
			SceneFlag.DearEvent,
			SceneFlag.Vote
		};


		/// <summary>
		/// _timer is the time spent in the current state. Wait and fade steps subtract their
		/// duration when they complete, so any overshoot carries into the next state.
		/// </summary>
		private AnimationState _animationState;
		private float _timer;
		private SceneModel _sceneModel;
		/// <summary>ユニットアイコンのアニメーションを行うクラスのリスト</summary>
		private List<UnitIconShowAbility> _unitIconShowAbilityList = new List<UnitIconShowAbility>();
		/// <summary>初期化済みであるか</summary>
		private bool isInitialized = false;


		/// <summary>
		/// 強制的にリストをカラにする<para/>
		/// ※注意点　アニメーション表示中に操作した場合何か起こるか未確認。
		/// </summary>
		public void CleanList()
		{
			_unitIconShowAbilityList.Clear();
		}

		/// <summary>
		/// ユニットアイコンのアニメーションも行うクラスをUnitAbilityFadeTimeManager.Instance._unitIconShowAbilityListにAddする
		/// </summary>
		public void SubscribeUnitIconShowAbilityList(UnitIconShowAbility target)
		{
			if (!_unitIconShowAbilityList.Contains(target))
			{
				// A new subscriber is given the current state first, so it joins the shared cycle
				// in step.
				target.SetAnimationState(_animationState);
				_unitIconShowAbilityList.Add(target);
			}
		}

		/// <summary>
		/// ユニットアイコンのアニメーションも行うクラスをUnitAbilityFadeTimeManager.Instance._unitIconShowAbilityListからRemoveする
		/// </summary>
		public void UnsubscribeUnitIconShowAbilityList(UnitIconShowAbility target)
		{
			if (_unitIconShowAbilityList.Contains(target))
			{
				_unitIconShowAbilityList.Remove(target);
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialise(SceneModel sceneModel)
		{
			if (this.isInitialized)
			{
				// 初期化済み
				return;
			}

			// The flag is set before subscribing, so a repeated call cannot add a second pair of
			// subscriptions.
			this.isInitialized = true;
			this._sceneModel = sceneModel;

			//_sceneModel.Loaderのイベント監視
			this._sceneModel.Loader.OnCurrnetScene
				.Subscribe(_ =>
				{
					Init();
				}).AddTo(this).AddTo(this._sceneModel);

			//_sceneModel.Viewのイベント監視
			this._sceneModel.View.OnLayerFlag
				.Subscribe(_ =>
				{
					Init();
				}).AddTo(this).AddTo(this._sceneModel);
		}

		/// <summary>
		/// UnitAbilityFadeTimeManagerの初期化
		/// </summary>
		private void Init()
		{
			_timer = 0f;
			_animationState = AnimationState.Fadein;
		}

		/// <summary>
		/// Update
		/// </summary>
		void Update()
		{
			// In a hidden scene the cycle is reset every frame, so icons start with a fade-in when
			// a visible scene is entered.
			if (!IsUpdateAbilityIcon())
			{
				Init();
				return;
			}

			// The animation step reads the timer before this frame's delta is added, so the first
			// frame of a state sees only the time left over from the previous state.
			UpdateAnimation();
			_timer += TimeNode.UI.Delta;
		}

		/// <summary>
		/// _unitIconShowAbilityListで回しながら処理をする<para/>
		/// ほとんど処理がかぶっているので、集約してます
		/// </summary>
		private void UpdateUnitIconShowAbility(System.Action<UnitIconShowAbility> callBack)
		{
			bool isRemove = false;

			// Callbacks must not subscribe or unsubscribe icons, because changing the List during
			// this foreach throws.
			foreach (var unitIconShowAbility in _unitIconShowAbilityList)
			{
				if (unitIconShowAbility != null && !unitIconShowAbility.IsDestroyed)
				{
					callBack?.Invoke(unitIconShowAbility);
				}
				else
				{
					//_unitIconShowAbilityListにnullが含まれていたらtrue
					isRemove = true;
				}
			}

			// Removal waits until after the loop because a List cannot be changed while it is
			// being enumerated.
			if (isRemove)
			{
				//削除処理
				//リストにnullがあったら削除
				//nullは下記の条件で反映される
				//・シーン移動などでゲームオブジェクトが破棄された(unitIconShowAbility.gameObject == null)
				//・updateBaseUnitAbilityIcon()でdeleteCharacterAbility()が読み出されるとき(IsDestroyed == true)
				_unitIconShowAbilityList.RemoveAll(
					u=> u == null || u.IsDestroyed
				);
			}
		}

		/// <summary>
		/// 指定時間待ってからtoNextを処理する
		/// </summary>
		private void WaitAnimation(float waitTime, System.Action toNext)
		{
			// Example: with a wait of 2 and _timer at 2.3, toNext fires and 0.3 is left for the
			// next state.
			if (waitTime <= _timer)
			{
				_timer -= waitTime;
				toNext?.Invoke();
			}
		}

		/// <summary>
		/// 指定時間かけてフェードアニメーション処理をしてから、toNextを処理する
		/// _timerを処理な指定時間でフェードアニメーションをする
		/// </summary>
		private void PlayFadeAnimation(float fadeTime, bool isFadein, System.Action toNext)
		{

			UpdateUnitIconShowAbility(sender =>
			{
				try
				{
					/// _timerを指定時間の範囲で遷移する
					/// -Mathf.Max-
					/// __0より少なくならないようにする
					/// -Mathf.Min-
					/// __1より大きくならないようにする
					/// ※Mathf.Clamp(0,1)と同じ処理
					///
					/// -/-
					/// __1より大きくならない + 0より少なくならない　を守ったキレイな1から0の値で割合を返す
					///
					/// -例-
					/// _timer = 5
					/// fadeTime = 3
					///
					/// -計算-
					/// a =  Mathf.Min(Mathf.Max(5/3, 0), 1 );
					/// a =  Mathf.Min(Mathf.Max(1.667, 0), 1 );
					/// a =  Mathf.Min(1.667, 1 );
					/// ↓この計算がMathf.Clampと同じ。
					/// a = 1;

					var a = Mathf.Clamp(_timer / fadeTime, 0f, 1f);

					//1件目に出しているべきデータが無かったら
					//TopFrameの基本1件目Param
					//0から1、１から0で何もせずアニメーションを全て処理する
					if (sender.PositionType == UnitAbilityIconPositionType.Bottom &&
					   string.IsNullOrEmpty(sender.AbilityNow.ParamLabel))
					{
						// A bottom icon with an empty parameter label gets 0 both ways: 0 during
						// fade-in, and 1 - 1 = 0 during fade-out. Its animation value therefore
						// stays at 0 for the whole cycle.
						a = isFadein ? 0 : 1;
					}

					if (isFadein)
					{
						sender.UpdateAbilityAnimation(a);
					}
					else
					{
						// Fade-out runs the same ratio backwards. For example, fadeTime 0.5 and
						// _timer 0.2 give a = 0.4, so the icon receives 0.6.
						sender.UpdateAbilityAnimation(1 - a);
					}
				}
				catch
				{
					// On any exception the icon jumps to its end value and _timer is set to
					// fadeTime. The check below then completes the fade this frame with a zero
					// remainder.
					if (isFadein)
					{
						sender.UpdateAbilityAnimation(1f);
					}
					else
					{
						sender.UpdateAbilityAnimation(0f);
					}
					_timer = fadeTime;
				}
			});

			// The transition is checked once, after all icons are updated, so every icon sees the
			// same ratio within a frame.
			if (fadeTime <= _timer)
			{
				_timer -= fadeTime;
				toNext?.Invoke();
			}
		}

		/// <summary>
		/// UnitAbilityFadeTimeManager.Instance.AnimationState を変更し、
		/// _unitIconShowAbilityList.each.SetAnimationState()に設定する
		/// </summary>
		private void SetNextState(AnimationState nextState)
		{
			_animationState = nextState;

			UpdateUnitIconShowAbility(sender =>
			{
				sender.SetAnimationState(nextState);
			});
		}

		/// <summary>
		/// アビリティアイコンの更新をして良いか
		/// </summary>
		private bool IsUpdateAbilityIcon()
		{
			return !_hideAbilityIconSceneList.Contains(_sceneModel.Loader.CurrentScene);
		}

		/// <summary>
		/// アビリティアイコンのパラメータ表示切り替えアニメーション計算
		/// </summary>
		private void UpdateAnimation()
		{
			// 1～2
			//  1 : 最初は右から入るアニメーション処理
			// --_animationStateがFadeinの時に処理が入る（移動中も処理が入る）
			// --_timer >= FadeTimeの場合、次の状態に移る
			// --_animationState → FadeinWait
			//  2 : アニメーション後に少し待つ処理
			// --_animationStateがFadeinWaitの時に処理が入る（移動中は処理が入らない）
			// --_timer >= FadeinWaitTimeの場合、次の状態に移る
			// --_animationState → Fadeout

			// 3～4
			//  3 : 次の状態に行く前に、左に抜けるアニメーション処理
			// --_animationStateがFadeoutの時に処理が入る（移動中も処理が入る）
			// --_timer >= FadeTimeの場合、次の状態に移る
			// --_animationState → FadeoutWait
			//  4 : 次の状態に行く前に、少し待つ処理
			// --_animationStateがFadeoutWaitの時に処理が入る（移動中は処理が入らない）
			// --_timer >= FadeoutWaitTimeの場合、次の状態に移る
			// --_animationState → Next

			switch (_animationState)
			{
				case AnimationState.Fadein:
					PlayFadeAnimation(UnitIconFadeConfig.FadeTime, true, () =>
					{
						SetNextState(AnimationState.FadeinWait);
					});
					break;

				case AnimationState.FadeinWait:
					WaitAnimation(UnitIconFadeConfig.FadeinWaitTime, () =>
					{
						// The next parameter graphics are set as the fade-out begins, once the
						// wait after the fade-in is over.
						SetNextState(AnimationState.Fadeout);
						UpdateUnitIconShowAbility(sender =>
						{
							sender.SetParamNextGraphicList();
						});
					});
					break;

				case AnimationState.Fadeout:
					PlayFadeAnimation(UnitIconFadeConfig.FadeTime, false, () =>
					{
						SetNextState(AnimationState.FadeoutWait);
					});
					break;

				case AnimationState.FadeoutWait:
					WaitAnimation(UnitIconFadeConfig.FadeoutWaitTime, () =>
					{
						SetNextState(AnimationState.Next);
					});
					break;

				case AnimationState.Next:
					// Next lasts a single frame: it moves to Fadein, advances each icon to its
					// next data and resets the timer to 0, dropping any leftover time.
					SetNextState(AnimationState.Fadein);
					UpdateUnitIconShowAbility(sender =>
					{
						sender.SetNextData();
					});
					_timer = 0f;
					break;
			}
		}
	}
}
